/*
 * Holds an encoded certificate revocation list as one raw ASN.1 element and round-trips it through
 * the ASN.1 serializer. Parse accepts only a SEQUENCE tag. GetElementToParse then supplies a fresh
 * raw element wrapped with implicit tag 0. Encode writes _value back through the same kind of
 * wrapper.
 */
namespace Quatezo.Security.Cms
{
    /// <summary>
    /// Represents a certificate revocation list.
    /// </summary>
    internal class CertificateRevocationList
        : IAsnSerializable
    {
        private AsnRawElement _value;

        public CertificateRevocationList(byte[] value)
        {
            _value = new AsnRawElement(value);
        }

        internal CertificateRevocationList() { }

        void IAsnSerializable.Parse(AsnTag tag, bool popTagValue, int parsingMetaID)
        {
            AsnSerializer.CheckTag(AsnTag.Sequence, tag, popTagValue);
        }

        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool popTagValue, int parsingMetaID)
        {
            // Only parsingMetaID 65536 is handled; any other ID returns null. The new
            // AsnRawElement replaces whatever _value held before, so parsing overwrites a value
            // given to the byte[] constructor.
            if (parsingMetaID == 65536)
            {
                _value = new AsnRawElement();
                return new AsnImplicitTaggedValue(_value, 0, AsnTag.Any);
            }

            return null;
        }

        void IAsnSerializable.Decode(byte[] encoded, int index, int length)
        {
        }

        void IAsnSerializable.ProcessElements()
        {
        }

        void IAsnSerializable.Encode(AsnEncodingContext encodingContext)
        {
            AsnEncodingContext context = encodingContext;
            context.EncodeValues(new AsnImplicitTaggedValue(_value, 0, AsnTag.Any));
        }
    }
}
