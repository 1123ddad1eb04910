namespace Quatezo {
    /// <summary>
    /// A quoted string read from a header value by Quatezo_WM; ToString gives its text without the
    /// quotes and backslashes.
    /// </summary>
    internal class Quatezo_PL
    {
        readonly string text;

        public Quatezo_PL(string text) {
            this.text = text;
        }

        public override string ToString() {
            return text;
        }
    }
}
