namespace Quatezo.Security.Cms
{
    /// <summary>
    /// Represents a certificate revocation list.
    /// </summary>
    internal class CertificateRevocationList
        : Quatezo_GB
    {
        /// <summary>
        /// The content is kept as raw encoded bytes inside a tag-0 wrapper, not parsed into fields.
        /// </summary>
        private Quatezo_DB _value;

        public CertificateRevocationList(byte[] value)
        {
            _value = new Quatezo_DB(value);
        }

        internal CertificateRevocationList() { }

        void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool popTagValue, int parsingMetaID)
        {
            Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, popTagValue);
        }

        Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool popTagValue, int parsingMetaID)
        {
            // Only this meta id yields an element; any other returns null.
            if (parsingMetaID == 65536)
            {
                _value = new Quatezo_DB();
                return new Quatezo_BB(_value, 0, Quatezo_FB.D);
            }

            return null;
        }

        void Quatezo_GB.Quatezo_D1C(byte[] encoded, int index, int length)
        {
        }

        void Quatezo_GB.Quatezo_I2B()
        {
        }

        void Quatezo_GB.Quatezo_E1C(Quatezo_LB encodingContext)
        {
            Quatezo_LB context = encodingContext;
            // Same wrapper as in GetElementToParse, so encoding mirrors parsing.
            context.Quatezo_P2C(new Quatezo_BB(_value, 0, Quatezo_FB.D));
        }
    }
}
