using System;
using System.Text;
using Quatezo.Net.Mail;

namespace Quatezo {
    /// <summary>
    /// Cursor over an unfolded header value (RFC 5322): reads atoms, quoted strings, comments and
    /// single characters, and skips white space and comments (CFWS).
    /// </summary>
    internal class Quatezo_WM
    {
        readonly string text;
        int position;

        public Quatezo_WM(string text) {
            this.text = text ?? "";
        }

        public bool Quatezo_ERF {
            get { return position >= text.Length; }
        }

        public bool Eof {
            get { return Quatezo_ERF; }
        }

        /// <summary>
        /// The character at the cursor, or '\0' at the end.
        /// </summary>
        public char Quatezo_CRF {
            get { return position < text.Length ? text[position] : '\0'; }
        }

        public int Quatezo_U2C {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Reads one character; at the end the value is cut short, which is a MimeException.
        /// </summary>
        public char Quatezo_TVF() {
            if (Quatezo_ERF) {
                throw new MimeException("Header value ends unexpectedly.");
            }
            return text[position++];
        }

        /// <summary>
        /// Skips white space only, so a comment after it stays to be read.
        /// </summary>
        public void Quatezo_VVF() {
            while (!Quatezo_ERF && IsWhiteSpace(text[position])) {
                position++;
            }
        }

        /// <summary>
        /// Skips white space, comments and any of the given characters, in any order.
        /// </summary>
        public void Quatezo_RVF(char[] characters) {
            while (!Quatezo_ERF) {
                char ch = text[position];
                if (ch == '(') {
                    ReadComment();
                }
                else if (IsWhiteSpace(ch) || Array.IndexOf(characters, ch) >= 0) {
                    position++;
                }
                else {
                    break;
                }
            }
        }

        public void ParseCharacter(params char[] characters) {
            Quatezo_RVF(characters);
        }

        /// <summary>
        /// Reads the given character, which must be at the cursor.
        /// </summary>
        public void Quatezo_XVF(char ch) {
            if (Quatezo_ERF || text[position] != ch) {
                throw new MimeException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "'{0}' expected at position {1} of '{2}'.", ch, position, text));
            }
            position++;
        }

        /// <summary>
        /// Skips CFWS and reads the given character if it comes next; a missing one is tolerated.
        /// </summary>
        public void Quatezo_EWF(char ch) {
            Quatezo_RVF(new char[0]);
            if (!Quatezo_ERF && text[position] == ch) {
                position++;
            }
        }

        /// <summary>
        /// True for atext (RFC 5322 3.2.3) and for any non-ASCII character (RFC 6532).
        /// </summary>
        public static bool Quatezo_SVF(char ch) {
            if (ch > 127) {
                return true;
            }
            if (ch <= ' ' || ch == 127) {
                return false;
            }
            return "()<>[]:;@\\,.\"".IndexOf(ch) < 0;
        }

        /// <summary>
        /// Reads the atom at the cursor; it is empty when the cursor is not on an atom character.
        /// </summary>
        public Quatezo_LL Quatezo_UVF() {
            int start = position;
            while (!Quatezo_ERF && Quatezo_SVF(text[position])) {
                position++;
            }
            return new Quatezo_LL(text.Substring(start, position - start));
        }

        /// <summary>
        /// Reads the quoted string at the cursor. A backslash keeps the next character; a missing
        /// closing quote ends the string at the end of the value.
        /// </summary>
        public Quatezo_PL Quatezo_GRF() {
            Quatezo_XVF('"');
            StringBuilder builder = new StringBuilder();
            while (!Quatezo_ERF) {
                char ch = text[position++];
                if (ch == '"') {
                    break;
                }
                if (ch == '\\' && !Quatezo_ERF) {
                    ch = text[position++];
                }
                builder.Append(ch);
            }
            return new Quatezo_PL(builder.ToString());
        }

        /// <summary>
        /// Reads the comment at the cursor, nested comments included, and returns its text without
        /// the outer parentheses.
        /// </summary>
        public string ReadComment() {
            Quatezo_XVF('(');
            StringBuilder builder = new StringBuilder();
            int depth = 1;
            while (!Quatezo_ERF) {
                char ch = text[position++];
                if (ch == '\\' && !Quatezo_ERF) {
                    ch = text[position++];
                }
                else if (ch == '(') {
                    depth++;
                }
                else if (ch == ')' && --depth == 0) {
                    break;
                }
                builder.Append(ch);
            }
            return builder.ToString();
        }

        static bool IsWhiteSpace(char ch) {
            return ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n';
        }
    }
}
