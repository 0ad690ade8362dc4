/*
 * Holds the named children of a CommandScope as a map from each key to the scopes under it, in the
 * order they were added. A key repeated in a message therefore keeps every occurrence. Lookups
 * return the first occurrence's text as a string or an integer. The list freezes with its owning
 * scope, after which adding throws and HasMultipleChildren caches its answer.
 */
using System;
using System.Collections.Generic;

namespace UploadServiceCommon.Parsers {
    public class CommandScopeList : IFreezer {
        private bool mIsFrozen;
        private Dictionary<string, List<CommandScope>> mDictionary = new Dictionary<string, List<CommandScope>>();
        private bool? mHasMultipleChildren;

        public CommandScopeList() { }

        /// <summary>
        /// Returns the dictionary's struct enumerator, so foreach works directly over key/list
        /// pairs.
        /// </summary>
        public Dictionary<string, List<CommandScope>>.Enumerator GetEnumerator() {
            return mDictionary.GetEnumerator();
        }

        public void AddCmdScopeChild(string command, CommandScope scope) {
            VerifyAccess();
            List<CommandScope> list;
            if (!mDictionary.TryGetValue(command, out list)) {
                mDictionary[command] = list = new List<CommandScope>();
            }
            list.Add(scope);
        }

        /// <summary>
        /// Counts distinct keys, not scopes: two children both named x count once.
        /// </summary>
        public int SiblingCount {
            get {
                return mDictionary.Count;
            }
        }

        /// <summary>
        /// True when this level has more than one distinct key, or when any child under a single
        /// key has that property further down. Repeats of one key alone do not make it true. The
        /// answer is cached only once frozen, because children may still be added before that.
        /// </summary>
        public bool HasMultipleChildren {
            get {
                if (mHasMultipleChildren.HasValue) {
                    return mHasMultipleChildren.Value;
                }
                bool result = false;
                if (mDictionary.Values.Count > 1) {
                    result = true;
                } else {
                    foreach (List<CommandScope> list in mDictionary.Values) {
                        foreach (CommandScope scope in list) {
                            if (scope.Commands.HasMultipleChildren) {
                                result = true;
                                break;
                            }
                        }
                        if (result) {
                            break;
                        }
                    }
                }
                if (mIsFrozen) {
                    mHasMultipleChildren = result;
                }
                return result;
            }
        }

        public bool HasCmdKey(string cmd) {
            return mDictionary.ContainsKey(cmd);
        }

        /// <summary>
        /// A missing key is reported as a plain Exception naming the key, rather than
        /// KeyNotFoundException.
        /// </summary>
        public List<CommandScope> GetCmdKeyList(string cmd) {
            try {
                return mDictionary[cmd];
            } catch (KeyNotFoundException) {
                throw new Exception(string.Format("Key: {0}, was not found in command collection", cmd));
            }
        }

        /// <summary>
        /// Uses the first scope under the key. An absent key gives an empty string, unless
        /// isRequired is set, in which case it throws naming the field.
        /// </summary>
        public string GetFirstCmdItemText(string cmd, bool isRequired) {
            try {
                List<CommandScope> list;
                if (mDictionary.TryGetValue(cmd, out list)) {
                    return list[0].Text;
                }
            } catch {
            }
            if (isRequired) {
                throw new Exception("Missing required field: " + cmd);
            }
            return string.Empty;
        }

        /// <summary>
        /// defaultValue is what comes back when the key is absent.
        /// </summary>
        public int GetFirstCmdItemTextInt(string cmd, int defaultValue) {
            int value = defaultValue;
            try {
                List<CommandScope> list;
                if (mDictionary.TryGetValue(cmd, out list)) {
                    int.TryParse(list[0].Text, out value);
                }
            } catch {
            }
            return value;
        }

        #region IFreezer Members
        public bool IsFrozen {
            get {
                return mIsFrozen;
            }
        }

        public void Freeze() {
            if (mIsFrozen) {
                return;
            }
            mIsFrozen = true;
            foreach (KeyValuePair<string, List<CommandScope>> pair in mDictionary) {
                foreach (CommandScope scope in pair.Value) {
                    scope.Freeze();
                }
            }
        }
        #endregion IFreezer Members

        private void VerifyAccess() {
            if (mIsFrozen) {
                throw new Exception("Cannot use frozen class");
            }
        }
    }
}
