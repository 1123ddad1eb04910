using System;
using System.IO;
using System.Text;

namespace Quatezo {
    /// <summary>
    /// Small helpers of the MIME readers and writers: hex digits, quoting, charsets and the RFC 2047
    /// Q encoding.
    /// </summary>
    internal static class MimeUtils
    {
        /// <summary>
        /// The value of a hex digit, either case, or -1.
        /// </summary>
        public static int ParseHexDigit(byte value) {
            if (value >= '0' && value <= '9') {
                return value - '0';
            }
            if (value >= 'A' && value <= 'F') {
                return value - 'A' + 10;
            }
            if (value >= 'a' && value <= 'f') {
                return value - 'a' + 10;
            }
            return -1;
        }

        /// <summary>
        /// Puts the text between the two marks, with a backslash before each backslash and mark
        /// inside it.
        /// </summary>
        public static string Quote(string text, char open, char close) {
            StringBuilder builder = new StringBuilder(text.Length + 2);
            builder.Append(open);
            foreach (char ch in text) {
                if (ch == '\\' || ch == open || ch == close) {
                    builder.Append('\\');
                }
                builder.Append(ch);
            }
            builder.Append(close);
            return builder.ToString();
        }

        /// <summary>
        /// Picks the charset for the text and returns its bytes in it: the preferred encoding, then
        /// the fallback (when it is an Encoding), then us-ascii for ASCII text, else UTF-8. An
        /// encoding is taken only when it gives the text back unchanged.
        /// </summary>
        public static Encoding SelectEncoding(Encoding preferred, object fallback, string text, out byte[] bytes) {
            Encoding[] candidates = { preferred, fallback as Encoding, IsAscii(text) ? Encoding.ASCII : null };
            foreach (Encoding candidate in candidates) {
                if (candidate == null) {
                    continue;
                }
                bytes = candidate.GetBytes(text);
                if (candidate.GetString(bytes) == text) {
                    return candidate;
                }
            }
            bytes = Encoding.UTF8.GetBytes(text);
            return Encoding.UTF8;
        }

        /// <summary>
        /// The RFC 2047 Q encoding: letters, digits and "!*+-/" stay, a space becomes '_' and every
        /// other byte "=XX". The result is safe in a phrase as well as in unstructured text.
        /// </summary>
        public static string EncodeQ(byte[] bytes, int offset, int count) {
            const string hex = "0123456789ABCDEF";
            StringBuilder builder = new StringBuilder(count * 3);
            for (int i = offset; i < offset + count; i++) {
                byte value = bytes[i];
                if (value >= 'a' && value <= 'z' || value >= 'A' && value <= 'Z' || value >= '0' && value <= '9' || "!*+-/".IndexOf((char)value) >= 0) {
                    builder.Append((char)value);
                }
                else if (value == ' ') {
                    builder.Append('_');
                }
                else {
                    builder.Append('=').Append(hex[value >> 4]).Append(hex[value & 15]);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// The encoding of a MIME charset name ("*language" suffix allowed), or null when it is unknown.
        /// </summary>
        internal static Encoding GetEncoding(string charset) {
            if (charset == null) {
                return null;
            }
            int star = charset.IndexOf('*');
            if (star >= 0) {
                charset = charset.Substring(0, star);
            }
            try {
                return Encoding.GetEncoding(charset.Trim());
            }
            catch (ArgumentException) {
                return null;
            }
            catch (NotSupportedException) {
                return null;
            }
        }

        /// <summary>
        /// Writes the bytes of text whose escapes (the escape character and two hex digits, either
        /// case) are decoded; with underscoreIsSpace (RFC 2047 Q) '_' is a space. An escape without
        /// two hex digits stays as it is.
        /// </summary>
        internal static void DecodeEscapes(string text, char escape, bool underscoreIsSpace, Stream output) {
            for (int i = 0; i < text.Length; i++) {
                int high = text[i] == escape && i + 2 < text.Length ? ParseHexDigit((byte)text[i + 1]) : -1;
                int low = high >= 0 ? ParseHexDigit((byte)text[i + 2]) : -1;
                if (low >= 0) {
                    output.WriteByte((byte)(high * 16 + low));
                    i += 2;
                }
                else {
                    output.WriteByte(underscoreIsSpace && text[i] == '_' ? (byte)' ' : (byte)text[i]);
                }
            }
        }

        internal static bool IsAscii(string text) {
            foreach (char ch in text) {
                if (ch > 127) {
                    return false;
                }
            }
            return true;
        }
    }
}
