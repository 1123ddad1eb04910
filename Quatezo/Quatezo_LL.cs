namespace Quatezo {
    /// <summary>
    /// An atom read from a header value by Quatezo_WM.
    /// </summary>
    internal class Quatezo_LL
    {
        readonly string text;

        public Quatezo_LL(string text) {
            this.text = text;
        }

        public override string ToString() {
            return text;
        }
    }
}
