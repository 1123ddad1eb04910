/*
 * Parses an e-mail address specification from a PString reader into a local part and an optional
 * domain, and writes it back out. Parse drives the helpers in order: an optional '<', an optional
 * route skipped by SkipRoute, the local part from ReadLocalPart and ReadDotAtomText, then '@' and
 * a domain from ReadDomain, which picks ReadDomainLiteral or ReadDomainText. Results where one
 * side came back empty are rebuilt through the string constructor, which splits on '@'. ToString
 * and Encode both give "local@domain", or just "local" when there is no domain.
 */
using Quatezo;
using System;
using System.IO;
using System.Text;
namespace Quatezo {
    [Serializable]
    internal class AddressSpecification
    {
        #region Fields

        /// <summary>
        /// Never null; the constructor rejects null and the string constructor always assigns it.
        /// </summary>
        readonly string localPart;
        /// <summary>
        /// Null means the address has no '@' part, so ToString and Encode then write the local part
        /// alone.
        /// </summary>
        readonly string domain;

        /// <summary>
        /// Shared instance returned by Empty, created on first use.
        /// </summary>
        static AddressSpecification emptyAddress;

        internal static AddressSpecification Empty
        {
            get
            {
                if (emptyAddress == null)
                {
                    // An empty local part with a null domain is exactly the state IsEmpty tests
                    // for.
                    emptyAddress = new AddressSpecification("", null);
                }
                return emptyAddress;
            }
        }

        #endregion

        internal bool IsEmpty
        {
            // A domain of "" is not null, so an address with an empty but present domain does not
            // count as empty.
            get { return localPart.Length == 0 && domain == null; }
        }

        #region Constructor

        internal AddressSpecification(string localPart, string domain)
        {
            if (localPart == null)
            {
                throw new ArgumentNullException("localPart");
            }
            this.localPart = localPart;
            this.domain = domain;
        }


        internal string LocalPart
        {
            get
            {
                return localPart;
            }
        }


        internal string Domain
        {
            get
            {
                return domain;
            }
        }
        #endregion

        #region ToString
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append(localPart.ToString());
            if (domain != null) {
                builder.Append('@');
                builder.Append(domain.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes the same text as ToString, but straight to the writer.
        /// </summary>
        public void Encode(TextWriter writer) {
            if (localPart.Length > 0) {
                writer.Write(localPart.ToString());
            }
            if (domain != null) {
                writer.Write("@");
                writer.Write(domain.ToString());
            }
        }

        /// <summary>
        /// Collects domain text until end of input, ',', ';' or ':', or until '&lt;' outside
        /// brackets or '&gt;' inside them, leaving that stop character unread. Atoms are appended
        /// whole and other characters one at a time.
        /// </summary>
        static string ReadDomainText(PString reader, bool inAngleBrackets) {
            int commentPosition = -1;
            StringBuilder builder = new StringBuilder();
            while (true) {
                Atom token;
                if (reader.Eof || reader.Current == ',' || reader.Current == ';' || reader.Current == ':') {
                    if (!inAngleBrackets) {
                        break;
                    }
                    // Inside brackets, the list separator is also moved past before stopping.
                    reader.Skip(new char[] { ',', ';' });
                    break;
                }
                if (!inAngleBrackets && reader.Current == '<' || inAngleBrackets && reader.Current == '>') {
                    break;
                }
                if (!inAngleBrackets && reader.Current == '(') {
                    // Remembers where the '(' began; any later content resets this to -1.
                    commentPosition = reader.Position;
                    reader.Skip(new char[0]);
                    continue;
                }
                if (!PString.IsAtomCharacter(reader.Current)) {
                    builder.Append(reader.Current);
                    reader.ReadCharacter();
                }
                else {
                    token = reader.ReadAtom();
                    builder.Append(token);
                }
                commentPosition = -1;
                if (inAngleBrackets) {
                    reader.Skip(new char[0]);
                }
                else {
                    reader.SkipWhiteSpace();
                }
            }
            // If nothing followed the last '(', the reader is moved back to it so the caller sees
            // that text again.
            if (commentPosition >= 0) {
                reader.Position = commentPosition;
            }
            return builder.ToString();
        }

        static string ReadDomainLiteral(PString reader) {
            reader.Expect('[');
            StringBuilder builder = new StringBuilder();
            while (true) {
                reader.Skip(new char[0]);
                char ch = reader.ReadCharacter();
                if (ch == ']') {
                    break;
                }
                if (ch == '\\') {
                    ch = reader.ReadCharacter();
                }
                builder.Append(ch);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A leading '[' selects the literal form; anything else is read as ordinary domain text.
        /// </summary>
        static string ReadDomain(PString reader, bool inAngleBrackets) {
            reader.Skip(new char[0]);
            if (reader.Current == '[') {
                return ReadDomainLiteral(reader);
            }
            return ReadDomainText(reader, inAngleBrackets);
        }

        static void SkipRoute(PString reader, bool inAngleBrackets) {
            reader.Skip(new char[0]);
            if (reader.Current != '@') {
                return;
            }
            reader.ReadCharacter();
            while (reader.Current != ':') {
                string routeDomain = ReadDomain(reader, inAngleBrackets);
                // An empty domain means no characters were taken, so one is consumed here to keep
                // the loop moving.
                if (routeDomain.Length == 0) {
                    reader.ReadCharacter();
                }
                if (inAngleBrackets) {
                    reader.Skip(new char[] { '>' });
                }
                reader.Skip(new char[] { ',', ';', '@' });
                // At end of input it returns without requiring the ':'.
                if (reader.Eof) {
                    return;
                }
            }
            reader.Expect(':');
            reader.Skip(new char[0]);
        }

        /// <summary>
        /// Reads dotted atom text up to end of input, '@' or '&gt;'. Whitespace after a '.' is
        /// skipped.
        /// </summary>
        static string ReadDotAtomText(PString reader) {
            StringBuilder builder = new StringBuilder();
            while (true) {
                if (reader.Eof || reader.Current == '@' || reader.Current == '>') {
                    break;
                }
                if (reader.Current == '.') {
                    builder.Append('.');
                    reader.ReadCharacter();
                    reader.SkipWhiteSpace();
                }
                else if (reader.Current == ':') {
                    // A colon throws away everything collected so far, so "x:y" yields "y".
                    builder.Length = 0;
                    reader.ReadCharacter();
                    reader.Skip(new char[0]);
                }
                else if (!PString.IsAtomCharacter(reader.Current)) {
                    builder.Append(reader.Current);
                    reader.ReadCharacter();
                }
                else {
                    Atom atom = reader.ReadAtom();
                    builder.Append(atom);
                    reader.Skip(new char[0]);
                }
            }
            // A trailing ';' is dropped, so "abc;" yields "abc".
            if (builder.Length > 0 && builder[builder.Length - 1] == ';') {
                builder.Length -= 1;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Builds the local part from quoted strings and dotted atom text until end of input,
        /// '&gt;' or '@'. A trailing '&gt;' in the collected text is removed before it is returned.
        /// </summary>
        static string ReadLocalPart(PString reader) {
            reader.Skip(new char[0]);
            StringBuilder builder = new StringBuilder();
            while (true) {
                if (reader.Eof) {
                    if (builder.Length > 0 && builder[builder.Length - 1] == '>') {
                        builder.Length -= 1;
                    }
                    return builder.ToString();
                }
                switch (reader.Current) {
                    case '"':
                        QuotedString quoted = reader.ReadQuotedString();
                        builder.Append(quoted.ToString());
                        break;
                    case '>':
                    case '@':
                        if (builder.Length > 0 && builder[builder.Length - 1] == '>') {
                            builder.Length -= 1;
                        }
                        return builder.ToString();
                    default:
                        string text = ReadDotAtomText(reader);
                        builder.Append(text.ToString());
                        break;
                }
                reader.Skip(new char[0]);
            }
        }

        /// <summary>
        /// Returns null when no local part is found before end of input or a closing '&gt;'. Empty
        /// is returned when both the local part and the domain come back empty.
        /// </summary>
        public static AddressSpecification Parse(PString reader) {
            reader.Skip(new char[0]);
            bool inAngleBrackets = false;
            // A leading '<' switches the domain readers to bracket mode and lets a closing '>' be
            // taken after the domain.
            if (reader.Current == '<') {
                reader.ReadCharacter();
                reader.Skip(new char[0]);
                inAngleBrackets = true;
            }
            if (reader.Current == '@') {
                SkipRoute(reader, inAngleBrackets);
            }
            string localPart = ReadLocalPart(reader);
            if (reader.Eof) {
                if (localPart.Length == 0) {
                    return null;
                }
                return new AddressSpecification(localPart, null);
            }
            if (reader.Current == '>') {
                reader.ReadCharacter();
                if (localPart.Length == 0) {
                    return null;
                }
                return new AddressSpecification(localPart, null);
            }
            reader.Expect('@');
            string domain = ReadDomain(reader, inAngleBrackets);
            if (inAngleBrackets) {
                reader.SkipOptional('>');
            }
            string address;
            // When one side is empty, the other side goes through the '@'-splitting constructor.
            // Example: "a@" gives local part "a", domain "", and then an address "a" with a null
            // domain.
            if (domain.Length == 0) {
                if (localPart.Length == 0) {
                    return Empty;
                }
                address = localPart;
            }
            else if (localPart.Length > 0) {
                // Both sides are present, so only stray '@' characters at the joining edges are
                // trimmed.
                localPart = localPart.TrimEnd(new char[] { '@' });
                domain = domain.TrimStart(new char[] { '@' });
                return new AddressSpecification(localPart, domain);
            }
            else {
                address = domain;
            }
            address = address.Trim(new char[] { '@' });
            return new AddressSpecification(address);
        }

        /// <summary>
        /// Splits on '@': the first piece becomes the local part, the second the domain, and any
        /// further pieces are ignored. So "a@b@c" gives local part "a" and domain "b"; with no '@'
        /// the domain stays null.
        /// </summary>
        internal AddressSpecification(string address)
        {
            string text = address;
            string[] parts;
            parts = text.Split(new char[] { '@' });
            if (parts.Length == 0) {
                localPart = "";
                return;
            }
            localPart = parts[0];
            if (parts.Length > 1) {
                domain = parts[1];
            }
        }
        #endregion
    }
}
