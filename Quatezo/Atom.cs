namespace Quatezo {
    /// <summary>
    /// An atom read from a header value by PString.
    /// </summary>
    internal class Atom
    {
        readonly string text;

        public Atom(string text) {
            this.text = text;
        }

        public override string ToString() {
            return text;
        }
    }
}
