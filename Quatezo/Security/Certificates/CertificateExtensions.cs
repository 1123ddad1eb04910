/*
 * Decodes a SEQUENCE OF extensions, either from bytes through the constructor or as part of a
 * larger structure. Every child becomes a CertificateExtension whatever its tag, and the indexer
 * casts it back to that type.
 */
namespace Quatezo.Security.Certificates
{
	/// <summary>
	/// Certificate extensions: SEQUENCE OF Extension.
	/// </summary>
	internal class CertificateExtensions : SetOf, IAsnSerializable
	{
		public CertificateExtensions()
			: base(AsnTag.Sequence)
		{
		}

		public CertificateExtensions(byte[] encoded)
			: this()
		{
			AsnSerializer.Deserialize(this, encoded);
		}

		public new CertificateExtension this[int index]
		{
			get { return (CertificateExtension)base[index]; }
		}

		IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tag, bool constructed, int index)
		{
			CertificateExtension extension = new CertificateExtension();
			Add(extension);
			return extension;
		}
	}
}
