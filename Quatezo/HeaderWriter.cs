using System;
using System.IO;
using System.Text;

namespace Quatezo {
    /// <summary>
    /// Writes header fields, folding each line that grows past the limit at its last space or tab
    /// (RFC 5322 2.2.3). A line without such a place stays long. WriteLine ends a field with CRLF.
    /// </summary>
    internal class HeaderWriter : TextWriter
    {
        readonly TextWriter output;
        readonly StringBuilder line = new StringBuilder();
        int foldAt = -1;
        int lineLimit = 76;
        Encoding charset;

        public HeaderWriter(TextWriter output) : base(System.Globalization.CultureInfo.InvariantCulture) {
            this.output = output;
            NewLine = "\r\n";
        }

        /// <summary>
        /// The longest line written where a fold is possible.
        /// </summary>
        public int MaxLineLength {
            get { return lineLimit; }
            set { lineLimit = value; }
        }

        /// <summary>
        /// The charset encoded words are written in; null lets each text pick its own.
        /// </summary>
        public Encoding Charset {
            get { return charset; }
            set { charset = value; }
        }

        /// <summary>
        /// The column of the next character.
        /// </summary>
        public int Column {
            get { return line.Length; }
        }

        public override Encoding Encoding {
            get { return output.Encoding; }
        }

        public override void Write(char value) {
            if (value == '\r') {
                return;
            }
            if (value == '\n') {
                output.Write(line.ToString());
                output.Write("\r\n");
                line.Length = 0;
                foldAt = -1;
                return;
            }
            if ((value == ' ' || value == '\t') && line.Length > 0) {
                foldAt = line.Length;
            }
            line.Append(value);
            if (line.Length > lineLimit && foldAt > 0) {
                output.Write(line.ToString(0, foldAt));
                output.Write("\r\n");
                line.Remove(0, foldAt);
                foldAt = -1;
            }
        }

        public override void Flush() {
            output.Write(line.ToString());
            line.Length = 0;
            foldAt = -1;
            output.Flush();
        }
    }
}
