/*
 * Parses and holds one brace-delimited block of the command protocol: optional text plus named
 * child blocks, each child itself a CommandScope. The parsing constructor scans the shared message
 * string from an opening '{', recursing at each nested '{' and recording where the matching '}'
 * sits, then freezes the result. Scopes built with the parameterless constructor are filled by the
 * caller and serialized with CreateData, which caches its output and freezes the scope.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UploadServiceCommon.Parsers {
    public class CommandScope : IFreezer {
        private string mData;
        /// <summary>
        /// Positions of this scope's '{' and its matching '}' in mData. Both stay 0 for scopes
        /// built in code, and CreateData relies on that to tell those scopes from parsed ones.
        /// </summary>
        private int mScopeIndex;
        private int mScopeEndIndex;
        private string mText;
        private bool mIsFrozen;
        private CommandScopeList mCommandScopes = new CommandScopeList();

        public CommandScope(string data, int scopeIndex, int depth) {
            if (string.IsNullOrEmpty(data) || scopeIndex < 0 || scopeIndex > data.Length) {
                throw new Exception("Invalid string/index data");
            }
            // Depth 0 is the command's primary scope, so nesting beyond six levels is rejected.
            if (depth > 5) {
                throw new Exception(string.Format("Recursion depth beyond threshold. Probable corrupt packet. At index: {0}", scopeIndex));
            }
            mData = data;
            mScopeIndex = scopeIndex;
            mScopeEndIndex = mScopeIndex;
            Parse(data, scopeIndex, depth);
            Freeze();
        }

        public CommandScope() {
        }

        private int StartIndex {
            get {
                return mScopeIndex;
            }
        }

        private int EndIndex {
            get {
                return mScopeEndIndex;
            }
        }

        /// <summary>
        /// Each pass finds the next '{' and '}' from index. If '{' comes first it starts a child:
        /// the trimmed text before it becomes the key, the child parses itself, and the scan
        /// resumes past the child's '}'. If '}' comes first it closes this scope, and the trimmed,
        /// decoded text before it becomes Text. For "{ a{1} b{2} }" this gives children a (Text
        /// "1") and b (Text "2"), plus Text "" from the blank before the last '}'. Text is taken
        /// only from after the last child.
        /// </summary>
        private void Parse(string data, int scopeIndex, int depth) {
            if (scopeIndex + 1 >= mData.Length) {
                return;
            }
            for (int index = scopeIndex + 1; index < mData.Length; index++) {
                int openIndex = mData.IndexOf('{', index);
                int closeIndex = mData.IndexOf('}', index);
                if (closeIndex < 0) {
                    throw new Exception(string.Format("Failed parsing message. No ending scope index at: {0}", index));
                }
                if (openIndex > 0 && openIndex < closeIndex) {
                    string key = mData.Substring(index, openIndex - index).Trim();
                    CommandScope child = new CommandScope(mData, openIndex, depth + 1);
                    if (child.EndIndex == 0) {
                        throw new Exception(string.Format("Invalid message. EndIndex cannot be 0. Error caught at index: {0}", index));
                    }
                    mCommandScopes.AddCmdScopeChild(key, child);
                    // The loop's increment then moves one past the child's closing brace.
                    index = child.EndIndex;
                } else {
                    int textLength = closeIndex - index;
                    if (index == closeIndex || textLength <= 0 || closeIndex > mData.Length) {
                        mText = "";
                    } else {
                        mText = GenericParser.DecodeString(mData.Substring(index, textLength).Trim());
                    }
                    mScopeEndIndex = closeIndex;
                    return;
                }
            }
        }

        public CommandScopeList Commands {
            get {
                return mCommandScopes;
            }
        }

        public string Text {
            get {
                return mText;
            }
            set {
                VerifyAccess();
                mText = value == null ? string.Empty : value;
            }
        }

        /// <summary>
        /// Renders an indented, readable tree: depth tabs before this scope's text, then each key
        /// on its own line followed by its scope rendered one level deeper. PadLeft on a single tab
        /// yields depth tabs; for example, 2 gives two tabs.
        /// </summary>
        public string ToString(int depth) {
            StringBuilder builder = new StringBuilder(512);
            string indent = depth != 0 ? "\t".PadLeft(depth, '\t') : string.Empty;
            if (!string.IsNullOrEmpty(mText)) {
                builder.AppendFormat("{0}{1}", indent, mText);
            }
            foreach (KeyValuePair<string, List<CommandScope>> pair in mCommandScopes) {
                foreach (CommandScope scope in pair.Value) {
                    builder.AppendFormat("{0}{1}\r\n", indent, pair.Key);
                    builder.AppendFormat("{0}\r\n", scope.ToString(depth + 1));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns mData unchanged when it is already set, whether parsed or cached. Otherwise a
        /// leaf child is written as "key {text}", with its text escaped by EncodeString. A child
        /// that has children of its own is written as the key, then "{", its body and "}" on
        /// separate lines. A parsed child's body is copied raw from its source, and a built child's
        /// body is generated one tab deeper.
        /// </summary>
        public string CreateData(int depth) {
            if (!string.IsNullOrEmpty(mData)) {
                return mData;
            }
            string indent = string.Empty.PadLeft(depth, '\t');
            StringBuilder builder = new StringBuilder(1024);
            if (!string.IsNullOrEmpty(mText)) {
                builder.AppendFormat("{0}{1}", indent, mText);
            }
            foreach (KeyValuePair<string, List<CommandScope>> pair in mCommandScopes) {
                foreach (CommandScope scope in pair.Value) {
                    if (!scope.HasChildren()) {
                        builder.AppendFormat("{0}{1} {{{2}}}\r\n", indent, pair.Key, GenericParser.EncodeString(scope.mText));
                    } else {
                        builder.AppendFormat("{0}{1}\r\n", indent, pair.Key);
                        builder.AppendFormat("{0}{{\r\n", indent);
                        builder.Append(scope.EndIndex > scope.StartIndex ? scope.mData.Substring(scope.StartIndex + 1, scope.EndIndex - scope.StartIndex - 1) : scope.CreateData(depth + 1));
                        builder.AppendFormat("\r\n{0}}}\r\n", indent);
                    }
                }
            }
            mData = builder.ToString();
            // After serializing, the scope is frozen, so the Text setter throws from then on.
            Freeze();
            return mData;
        }

        /// <summary>
        /// A key is only added together with a scope in its list, so any key means that children
        /// exist.
        /// </summary>
        private bool HasChildren() {
            foreach (KeyValuePair<string, List<CommandScope>> pair in mCommandScopes) {
                if (pair.Value.Count > 0) {
                    return true;
                }
            }
            return false;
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
            if (mCommandScopes != null) {
                mCommandScopes.Freeze();
            }
        }

        private void VerifyAccess() {
            if (mIsFrozen) {
                throw new Exception("Cannot use frozen class");
            }
        }

        #endregion IFreezer Members
    }
}
