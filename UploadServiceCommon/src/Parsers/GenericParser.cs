/*
 * Turns a byte stream into Command objects. Feed decodes UTF-8 bytes, and AppendData buffers text
 * until the "};" terminator appears and then splits off one complete command. The static
 * EncodeString and DecodeString pair escape text so it cannot be read as protocol syntax. Each
 * instance keeps decoder and buffer state for one stream. When the buffer would outgrow its
 * capacity, the parser drops what it holds and enters a purge mode that discards input up to the
 * next terminator.
 */
using System.Text;

namespace UploadServiceCommon.Parsers {
    public class GenericParser {        
        private Encoding mEncoding = new UTF8Encoding();
        private Decoder mDecoder = new UTF8Encoding().GetDecoder();
        /// <summary>
        /// A capacity of 1,024,000 chars is the limit AppendData checks against.
        /// </summary>
        private StringBuilder mStringBuffer = new StringBuilder(1024*1000);
        private bool mPurging;
        private static readonly string EndingDelimiter = "};";

        /// <summary>
        /// '&amp;' is escaped first so that the '&amp;' introduced by later escapes is not escaped
        /// again. Escaping '}' keeps encoded text from forming the "};" terminator.
        /// </summary>
        public static string EncodeString(string data) {
            if (data == null) {
                return string.Empty;
            }
            data = data.Replace("&", "&0;");
            data = data.Replace("}", "&2;");
            data = data.Replace("{", "&3;");
            data = data.Replace("\r\n", "&4;");
            data = data.Replace("\t", "&5;");
            data = data.Replace(":", "&6;");
            data = data.Replace(" ", "&7;");
            return data;
        }

        /// <summary>
        /// Undoes the escapes in reverse order and restores '&amp;' last. For example, "a&amp;0;7;"
        /// (encoded from "a&amp;7;") is untouched by the "&amp;7;" step and becomes "a&amp;7;" only
        /// at the end.
        /// </summary>
        public static string DecodeString(string data) {
            if (data == null) {
                return string.Empty;
            }
            data = data.Replace("&7;", " ");
            data = data.Replace("&6;", ":");
            data = data.Replace("&5;", "\t");
            data = data.Replace("&4;", "\r\n");
            data = data.Replace("&3;", "{");
            data = data.Replace("&2;", "}");
            data = data.Replace("&0;", "&");
            return data;
        }

        public GenericParser() {
        }

        public byte[] GetBytes(string data) {
            return mEncoding.GetBytes(data);
        }

        public Command Feed(byte[] data, int length) {
            if (data == null || data.Length == 0) {
                return null;
            }
            // A multi-byte UTF-8 character split across two reads is completed on the next read,
            // since the decoder keeps the trailing partial bytes between calls.
            char[] chars = new char[mDecoder.GetCharCount(data, 0, length)];
            int charCount = mDecoder.GetChars(data, 0, length, chars, 0);
            string text = new string(chars, 0, charCount);
            // In purge mode input is dropped until a terminator arrives, and any text after it is
            // processed normally.
            if (mPurging) {
                if (text.Length == 0) {
                    return null;
                }
                int delimiterIndex = text.IndexOf(EndingDelimiter);
                if (delimiterIndex >= 0) {
                    text = text.Substring(delimiterIndex + EndingDelimiter.Length);
                    mStringBuffer.Length = 0;
                    mPurging = false;
                } else {
                    // With no terminator in this read, one character is kept in the buffer. The
                    // next read's first character is appended and the pair compared with "};", so
                    // a terminator split across two reads can still be matched.
                    if (mStringBuffer.Length == 0) {
                        mStringBuffer.Append(text[text.Length - 1]);
                        return null;
                    }
                    mStringBuffer.Append(text[0]);
                    if (mStringBuffer.ToString() == EndingDelimiter) {
                        mStringBuffer.Length = 0;
                        mPurging = false;
                        if (text.Length > 1) {
                            text = text.Substring(1, text.Length - 1);
                        } else {
                            return null;
                        }
                    } else {
                        mStringBuffer.Length = 0;
                        mStringBuffer.Append(text[0]);
                        return null;
                    }
                }
            }
            return AppendData(text);
        }

        /// <summary>
        /// If the new text would push the buffer past its capacity, both buffered and new text are
        /// discarded and purge mode starts. Only the first terminator is handled per call; anything
        /// after it stays buffered for later calls, including further complete commands. For
        /// buffered "A{x};B{", this returns a Command for "A{x};" and keeps "B{".
        /// </summary>
        private Command AppendData(string newString) {
            if (newString.Length + mStringBuffer.Length > mStringBuffer.Capacity) {
                mPurging = true;
                mStringBuffer.Length = 0;
                return null;
            }
            mStringBuffer.Append(newString);
            string text = mStringBuffer.ToString();
            int delimiterIndex = text.IndexOf(EndingDelimiter);
            if (delimiterIndex < 0) {
                return null;
            }
            mStringBuffer.Length = 0;
            int commandEnd = delimiterIndex + EndingDelimiter.Length;
            int remaining = text.Length - commandEnd;
            if (remaining > 0) {
                mStringBuffer.Append(text, commandEnd, remaining);
                text = text.Substring(0, commandEnd);
            }
            return new Command(text);
        }
    }
}
