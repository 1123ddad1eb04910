using Quatezo;
using System;
using System.IO;
using System.Text;
namespace Quatezo {
    /// <summary>
    /// Holds an address as a local part and an optional domain. A null domain means there was no
    /// '@' part, and ToString then writes the local part alone.
    /// </summary>
    [Serializable]
    internal class Quatezo_SM
    {
        #region Fields

        readonly string localPart;
        readonly string domain;

        static Quatezo_SM emptyAddress;

        /// <summary>
        /// Created on first use and then shared, so callers get the same instance each time.
        /// </summary>
        internal static Quatezo_SM Quatezo_NVF
        {
            get
            {
                if (emptyAddress == null)
                {
                    emptyAddress = new Quatezo_SM("", (String)null);
                }
                return emptyAddress;
            }
        }

        #endregion

        /// <summary>
        /// True only for an empty local part with no domain, which is the shape of the shared empty
        /// address.
        /// </summary>
        internal bool Quatezo_U8D
        {
            get { return localPart.Length == 0 && domain == null; }
        }

        #region Constructor

        /// <summary>
        /// The local part must not be null. The domain may be null to mean no domain.
        /// </summary>
        internal Quatezo_SM(string localPart, string domain)
        {
            if (localPart == null)
            {
                throw new ArgumentNullException("localPart");
            }
            this.localPart = localPart;
            this.domain = domain;
        }


        internal string Quatezo_OVF
        {
            get
            {
                return localPart;
            }
        }


        internal string Quatezo_BU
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

        public void Quatezo_G3C(TextWriter writer) {
            if (localPart.Length > 0) {
                writer.Write(localPart.ToString());
            }
            if (domain != null) {
                writer.Write("@");
                writer.Write(domain.ToString());
            }
        }

        /// <summary>
        /// Reads domain text up to ',', ';', ':' or the end. Outside angle brackets a '&lt;' also
        /// ends it; inside them only '&gt;' does.
        /// </summary>
        static string ReadDomainText(Quatezo_WM reader, bool inAngleBrackets) {
            int commentPosition = -1;
            StringBuilder builder = new StringBuilder();
            while (true) {
                Quatezo_LL token;
                if (reader.Quatezo_ERF || reader.Quatezo_CRF == ',' || reader.Quatezo_CRF == ';' || reader.Quatezo_CRF == ':') {
                    if (!inAngleBrackets) {
                        break;
                    }
                    reader.Quatezo_RVF(new char[] { ',', ';' });
                    break;
                }
                if (!inAngleBrackets && reader.Quatezo_CRF == '<' || inAngleBrackets && reader.Quatezo_CRF == '>') {
                    break;
                }
                // Comments are skipped only outside angle brackets. The position before the
                // comment is kept so that a trailing comment can be left unread.
                if (!inAngleBrackets && reader.Quatezo_CRF == '(') {
                    commentPosition = reader.Quatezo_U2C;
                    reader.Quatezo_RVF(new char[0]);
                    continue;
                }
                if (!Quatezo_WM.Quatezo_SVF(reader.Quatezo_CRF)) {
                    builder.Append(reader.Quatezo_CRF);
                    reader.Quatezo_TVF();
                }
                else {
                    token = reader.Quatezo_UVF();
                    builder.Append(token);
                }
                // Text after a comment means the comment sat inside the domain, so there is
                // nothing to rewind to.
                commentPosition = -1;
                if (inAngleBrackets) {
                    reader.Quatezo_RVF(new char[0]);
                }
                else {
                    reader.Quatezo_VVF();
                }
            }
            // Puts the reader back at the start of a trailing comment so the caller still sees it.
            if (commentPosition >= 0) {
                reader.Quatezo_U2C = commentPosition;
            }
            return builder.ToString();
        }

        /// <summary>
        /// The brackets are not kept, and a backslash keeps the next character literally, so
        /// '[1\]2]' gives '1]2'.
        /// </summary>
        static string ReadDomainLiteral(Quatezo_WM reader) {
            reader.Quatezo_XVF('[');
            StringBuilder builder = new StringBuilder();
            while (true) {
                reader.Quatezo_RVF(new char[0]);
                char ch = reader.Quatezo_TVF();
                if (ch == ']') {
                    break;
                }
                if (ch == '\\') {
                    ch = reader.Quatezo_TVF();
                }
                builder.Append(ch);
            }
            return builder.ToString();
        }

        static string ReadDomain(Quatezo_WM reader, bool inAngleBrackets) {
            reader.Quatezo_RVF(new char[0]);
            if (reader.Quatezo_CRF == '[') {
                return ReadDomainLiteral(reader);
            }
            return ReadDomainText(reader, inAngleBrackets);
        }

        static void SkipRoute(Quatezo_WM reader, bool inAngleBrackets) {
            reader.Quatezo_RVF(new char[0]);
            if (reader.Quatezo_CRF != '@') {
                return;
            }
            reader.Quatezo_TVF();
            while (reader.Quatezo_CRF != ':') {
                string routeDomain = ReadDomain(reader, inAngleBrackets);
                // An empty read may mean the reader did not move, so one character is consumed to
                // keep the loop from repeating forever.
                if (routeDomain.Length == 0) {
                    reader.Quatezo_TVF();
                }
                if (inAngleBrackets) {
                    reader.Quatezo_RVF(new char[] { '>' });
                }
                reader.Quatezo_RVF(new char[] { ',', ';', '@' });
                if (reader.Quatezo_ERF) {
                    return;
                }
            }
            reader.Quatezo_XVF(':');
            reader.Quatezo_RVF(new char[0]);
        }

        /// <summary>
        /// Stops before '@' or '&gt;' without consuming it, leaving it for ReadLocalPart.
        /// </summary>
        static string ReadDotAtomText(Quatezo_WM reader) {
            StringBuilder builder = new StringBuilder();
            while (true) {
                if (reader.Quatezo_ERF || reader.Quatezo_CRF == '@' || reader.Quatezo_CRF == '>') {
                    break;
                }
                if (reader.Quatezo_CRF == '.') {
                    builder.Append('.');
                    reader.Quatezo_TVF();
                    reader.Quatezo_VVF();
                }
                else if (reader.Quatezo_CRF == ':') {
                    // Text before a ':' is dropped, so 'team:joe' yields 'joe'.
                    builder.Length = 0;
                    reader.Quatezo_TVF();
                    reader.Quatezo_RVF(new char[0]);
                }
                else if (!Quatezo_WM.Quatezo_SVF(reader.Quatezo_CRF)) {
                    builder.Append(reader.Quatezo_CRF);
                    reader.Quatezo_TVF();
                }
                else {
                    Quatezo_LL atom = reader.Quatezo_UVF();
                    builder.Append(atom);
                    reader.Quatezo_RVF(new char[0]);
                }
            }
            // A trailing ';' is removed, so 'joe;' yields 'joe'.
            if (builder.Length > 0 && builder[builder.Length - 1] == ';') {
                builder.Length -= 1;
            }
            return builder.ToString();
        }

        static string ReadLocalPart(Quatezo_WM reader) {
            reader.Quatezo_RVF(new char[0]);
            StringBuilder builder = new StringBuilder();
            while (true) {
                if (reader.Quatezo_ERF) {
                    // A '>' at the end of the collected text is not part of the local part.
                    if (builder.Length > 0 && builder[builder.Length - 1] == '>') {
                        builder.Length -= 1;
                    }
                    return builder.ToString();
                }
                switch (reader.Quatezo_CRF) {
                    case '"':
                        Quatezo_PL quoted = reader.Quatezo_GRF();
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
                reader.Quatezo_RVF(new char[0]);
            }
        }

        /// <summary>
        /// Parses one address, with or without angle brackets. Returns null when no local part was
        /// read before the end or a '&gt;'. Returns the shared empty address when both sides of an
        /// '@' are empty.
        /// </summary>
        public static Quatezo_SM Quatezo_L3C(Quatezo_WM reader) {
            reader.Quatezo_RVF(new char[0]);
            bool inAngleBrackets = false;
            if (reader.Quatezo_CRF == '<') {
                reader.Quatezo_TVF();
                reader.Quatezo_RVF(new char[0]);
                inAngleBrackets = true;
            }
            if (reader.Quatezo_CRF == '@') {
                SkipRoute(reader, inAngleBrackets);
            }
            string localPart = ReadLocalPart(reader);
            if (reader.Quatezo_ERF) {
                if (localPart.Length == 0) {
                    return null;
                }
                return new Quatezo_SM(localPart, (String)null);
            }
            if (reader.Quatezo_CRF == '>') {
                reader.Quatezo_TVF();
                if (localPart.Length == 0) {
                    return null;
                }
                return new Quatezo_SM(localPart, (String)null);
            }
            reader.Quatezo_XVF('@');
            string domain = ReadDomain(reader, inAngleBrackets);
            if (inAngleBrackets) {
                reader.Quatezo_EWF('>');
            }
            string address;
            if (domain.Length == 0) {
                if (localPart.Length == 0) {
                    return Quatezo_NVF;
                }
                address = localPart;
            }
            else if (localPart.Length > 0) {
                // Stray '@' at the join are dropped, so local 'joe@' and domain '@host' give
                // 'joe@host'.
                localPart = localPart.TrimEnd(new char[] { '@' });
                domain = domain.TrimStart(new char[] { '@' });
                return new Quatezo_SM(localPart, domain);
            }
            else {
                // With no local part, the domain text alone reaches the string constructor. That
                // constructor makes 'host' the local part with a null domain.
                address = domain;
            }
            // Trimming '@' from both ends keeps the string constructor from producing an empty
            // local part or an empty domain.
            address = address.Trim(new char[] { '@' });
            return new Quatezo_SM(address);
        }

        /// <summary>
        /// The first piece before an '@' is the local part and the second is the domain; further
        /// pieces are dropped, so 'a@b@c' gives 'a' and 'b'. Without an '@' the domain stays null.
        /// </summary>
        internal Quatezo_SM(string address)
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
