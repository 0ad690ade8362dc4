/*
 * Represents one protocol command: a command name followed by a brace-delimited scope tree, ended
 * with "};" when serialized. A Command parsed from text is frozen at once and keeps that text as
 * Data. One built with the parameterless constructor stays editable until Freeze, and reading Data
 * then serializes CommandText and PrimaryScope through CreateData. Freezing cascades into the
 * scope tree, after which the setters throw.
 */
using System;
using System.Text;

namespace UploadServiceCommon.Parsers {
    public class Command : IFreezer {
        private string mData;
        private string mCommandText;
        private CommandScope mCommandScope;
        private bool mIsFrozen;

        public Command(string data) {
            if (string.IsNullOrEmpty(data)) {
                throw new Exception("Invalid Command Data. Cannot be null");
            }
            mData = data;
            // Only a '{' after at least one character is used. For "Upload{...};" CommandText
            // becomes "Upload". With '{' first or no brace at all, CommandText and PrimaryScope
            // stay null, but the command is still frozen.
            int scopeIndex = mData.IndexOf('{');
            if (scopeIndex > 0) {
                mCommandText = mData.Substring(0, scopeIndex).Trim();
                mCommandScope = new CommandScope(mData, scopeIndex, 0);
            }
            Freeze();
        }

        /// <summary>
        /// Starts unfrozen with an empty scope, so CommandText and PrimaryScope can be assigned
        /// before Data is read.
        /// </summary>
        public Command() {
            mCommandScope = new CommandScope();
        }

        public string Data {
            get {
                if (!string.IsNullOrEmpty(mData)) {
                    return mData;
                }
                return CreateData();
            }
        }

        public string CommandText {
            get {
                return mCommandText;
            }
            set {
                VerifyAccess();
                if (string.IsNullOrEmpty(value)) {
                    throw new Exception("Command Text cannot be blank");
                }
                mCommandText = value;
            }
        }

        public CommandScope PrimaryScope {
            get {
                return mCommandScope;
            }
            set {
                VerifyAccess();
                if (value == null) {
                    throw new Exception("CommandScope cannot be null");
                }
                mCommandScope = value;
            }
        }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Command: {0}\r\n", mCommandText);
            if (mCommandScope != null) {
                builder.Append(mCommandScope.ToString(1));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Output is the name, CRLF, "{", CRLF, the scope body indented one tab, CRLF, then "};".
        /// The result is cached in mData, and later reads return it unchanged.
        /// </summary>
        private string CreateData() {
            if (!string.IsNullOrEmpty(mData)) {
                return mData;
            }
            if (string.IsNullOrEmpty(mCommandText) || mCommandScope == null) {
                throw new Exception("Incomplete Command. Missing CommandText and/or CommandScope(s)");
            }
            StringBuilder builder = new StringBuilder(1024);
            builder.AppendFormat("{0}\r\n{{\r\n{1}\r\n}};", mCommandText, mCommandScope.CreateData(1));
            mData = builder.ToString();
            return mData;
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
            if (mCommandScope != null) {
                mCommandScope.Freeze();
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
