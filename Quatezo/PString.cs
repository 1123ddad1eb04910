using System;
using System.Text;
using Quatezo.Net.Mail;

namespace Quatezo {
    /// <summary>
    /// Cursor over an unfolded header value (RFC 5322): reads atoms, quoted strings, comments and
    /// single characters, and skips white space and comments (CFWS).
    /// </summary>
    internal class PString
    {
        readonly string text;
        int position;

        public PString(string text) {
            this.text = text ?? "";
        }

        public bool Eof {
            get { return position >= text.Length; }
        }

        /// <summary>
        /// The character at the cursor, or '\0' at the end.
        /// </summary>
        public char Current {
            get { return position < text.Length ? text[position] : '\0'; }
        }

        public int Position {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Reads one character; at the end the value is cut short, which is a MimeException.
        /// </summary>
        public char ReadCharacter() {
            if (Eof) {
                throw new MimeException("Header value ends unexpectedly.");
            }
            return text[position++];
        }

        /// <summary>
        /// Skips white space only, so a comment after it stays to be read.
        /// </summary>
        public void SkipWhiteSpace() {
            while (!Eof && IsWhiteSpace(text[position])) {
                position++;
            }
        }

        /// <summary>
        /// Skips white space, comments and any of the given characters, in any order.
        /// </summary>
        public void Skip(char[] characters) {
            while (!Eof) {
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
            Skip(characters);
        }

        /// <summary>
        /// Reads the given character, which must be at the cursor.
        /// </summary>
        public void Expect(char ch) {
            if (Eof || text[position] != ch) {
                throw new MimeException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "'{0}' expected at position {1} of '{2}'.", ch, position, text));
            }
            position++;
        }

        /// <summary>
        /// Skips CFWS and reads the given character if it comes next; a missing one is tolerated.
        /// </summary>
        public void SkipOptional(char ch) {
            Skip(new char[0]);
            if (!Eof && text[position] == ch) {
                position++;
            }
        }

        /// <summary>
        /// True for atext (RFC 5322 3.2.3) and for any non-ASCII character (RFC 6532).
        /// </summary>
        public static bool IsAtomCharacter(char ch) {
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
        public Atom ReadAtom() {
            int start = position;
            while (!Eof && IsAtomCharacter(text[position])) {
                position++;
            }
            return new Atom(text.Substring(start, position - start));
        }

        /// <summary>
        /// Reads the quoted string at the cursor. A backslash keeps the next character; a missing
        /// closing quote ends the string at the end of the value.
        /// </summary>
        public QuotedString ReadQuotedString() {
            Expect('"');
            StringBuilder builder = new StringBuilder();
            while (!Eof) {
                char ch = text[position++];
                if (ch == '"') {
                    break;
                }
                if (ch == '\\' && !Eof) {
                    ch = text[position++];
                }
                builder.Append(ch);
            }
            return new QuotedString(builder.ToString());
        }

        /// <summary>
        /// Reads the comment at the cursor, nested comments included, and returns its text without
        /// the outer parentheses.
        /// </summary>
        public string ReadComment() {
            Expect('(');
            StringBuilder builder = new StringBuilder();
            int depth = 1;
            while (!Eof) {
                char ch = text[position++];
                if (ch == '\\' && !Eof) {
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
