namespace Quatezo {
    /// <summary>
    /// A quoted string read from a header value by PString; ToString gives its text without the
    /// quotes and backslashes.
    /// </summary>
    internal class QuotedString
    {
        readonly string text;

        public QuotedString(string text) {
            this.text = text;
        }

        public override string ToString() {
            return text;
        }
    }
}
