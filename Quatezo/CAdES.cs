/*
 * Reads and writes a signed message in ASN.1 through IAsnSerializable callbacks, and a recipient
 * key entry whose identifier comes in one of two shapes. For SignedData, GetElementToParse hands
 * out child objects that fill the fields, and ProcessElements then rebuilds the content, the
 * digests and each signer's certificate from them. Encoding goes through outerContentInfo, which
 * Reset creates with this object as its argument. The digestAlgorithms and digests lists stay
 * index-aligned, and the content cannot change once any signer holds a signature. Binary
 * serialization stores the encoded message plus any detached content, and the serialization
 * constructor replays them through Decode.
 */
using System;
using Quatezo.Security.Certificates;
using Quatezo.Security.Cryptography.Pkcs;

namespace Quatezo
{
    /// <summary>
    /// Holds an identifier and an octet string. The identifier is either an IssuerAndSerialNumber
    /// SubjectIdentifier or, when the implicitly tagged TaggedHash is present, one built from that
    /// element's octet string.
    /// </summary>
    internal class RecipientEncryptedKey : IAsnSerializable
    {
        /// <summary>
        /// Despite its name, this holds the recipient SubjectIdentifier. It is parsed directly, or
        /// replaced in ProcessElements from taggedHash.
        /// </summary>
        SubjectIdentifier algorithm;

        /// <summary>
        /// Non-null only when the tagged form was parsed. Its presence decides how tag 0 is read
        /// and which shape Encode writes.
        /// </summary>
        TaggedHash taggedHash;

        /// <summary>
        /// The octet string exposed as EncryptedKey. It is null until parsing or a caller sets it.
        /// </summary>
        AsnOctetString hashValue;

        public SubjectIdentifier RecipientIdentifier
        {
            get { return algorithm; }
        }

        public byte[] EncryptedKey
        {
            get { return hashValue.Value; }
        }

        /// <summary>
        /// Accepts this element only as a constructed Sequence, as checked by
        /// AsnSerializer.CheckTag.
        /// </summary>
        void IAsnSerializable.Parse(AsnTag tagClass, bool constructed, int tag)
        {
            AsnSerializer.CheckTag(AsnTag.Sequence, tagClass, constructed);
        }

        /// <summary>
        /// Which tag 0 means depends on what came before. Trace of the plain form: tag 0 arrives
        /// with taggedHash null and becomes the identifier, then tag 1 becomes hashValue. Trace of
        /// the tagged form: tag 65536 creates taggedHash, so the following tag 0 becomes hashValue.
        /// </summary>
        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tagClass, bool constructed, int tag)
        {
            switch (tag)
            {
                case 0:
                    // A null taggedHash means no tagged element has been seen, so this tag 0 is
                    // the leading identifier.
                    if (taggedHash == null)
                    {
                        algorithm = new SubjectIdentifier(SubjectIdentifierType.IssuerAndSerialNumber);
                        return algorithm.GetElement();
                    }
                    else
                    {
                        hashValue = new AsnOctetString();
                        return hashValue;
                    }
                case 65536:
                    taggedHash = new TaggedHash();
                    return new AsnImplicitTaggedValue(taggedHash, 0, AsnTag.Sequence);
                // Tag 1 is taken as the octet string only in the plain form. After a tagged
                // element it falls through to null.
                case 1:
                    if (taggedHash == null)
                    {
                        hashValue = new AsnOctetString();
                        return hashValue;
                    }
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Stores nothing; this object's state comes only from the child elements returned by
        /// GetElementToParse.
        /// </summary>
        void IAsnSerializable.Decode(byte[] data, int offset, int count)
        {
        }

        /// <summary>
        /// Runs with the children already parsed. In the tagged form it overwrites algorithm, which
        /// nothing else set in that form.
        /// </summary>
        void IAsnSerializable.ProcessElements()
        {
            if (taggedHash != null)
                algorithm = taggedHash.ToAlgorithm();
        }

        /// <summary>
        /// Mirrors parsing: the identifier element or the implicitly tagged TaggedHash, always
        /// followed by hashValue.
        /// </summary>
        void IAsnSerializable.Encode(AsnEncodingContext writer)
        {
            IAsnSerializable[] elements;
            if (taggedHash == null)
                elements = new IAsnSerializable[] { algorithm.GetElement(), hashValue };
            else
                elements = new IAsnSerializable[] { new AsnImplicitTaggedValue(taggedHash, 0, AsnTag.Sequence), hashValue };

            writer.EncodeValues(elements);
        }

        /// <summary>
        /// An octet string, optionally followed by a GeneralizedTime, optionally followed by a
        /// sequence kept as a raw element.
        /// </summary>
        class TaggedHash : IAsnSerializable
        {
            /// <summary>
            /// Always present and created up front, so tag 0 fills this same instance instead of a
            /// new one.
            /// </summary>
            readonly AsnOctetString value = new AsnOctetString();

            /// <summary>
            /// Set only when a GeneralizedTime appears at tag 1. It enables a sequence at tag 2.
            /// </summary>
            AsnGeneralizedTime optionalElement;

            /// <summary>
            /// Kept undecoded as raw bytes and written back as it was.
            /// </summary>
            AsnRawElement trailingElement;

            public SubjectIdentifier ToAlgorithm()
            {
                return new SubjectIdentifier(value);
            }

            void IAsnSerializable.Parse(AsnTag tagClass, bool constructed, int tag)
            {
                AsnSerializer.CheckTag(AsnTag.Sequence, tagClass, constructed);
            }

            /// <summary>
            /// Tag 1 takes either the time or, with no time, the raw sequence. Tag 2 accepts the
            /// raw sequence only after a time was read. Any other combination returns null.
            /// </summary>
            IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tagClass, bool constructed, int tag)
            {
                switch (tag)
                {
                    case 0:
                        return value;
                    case 1:
                        if (tagClass == AsnTag.GeneralizedTime)
                        {
                            optionalElement = new AsnGeneralizedTime();
                            return optionalElement;
                        }
                        else if (tagClass == AsnTag.Sequence)
                        {
                            trailingElement = new AsnRawElement();
                            return trailingElement;
                        }
                        break;
                    case 2:
                        if (optionalElement != null && tagClass == AsnTag.Sequence)
                        {
                            trailingElement = new AsnRawElement();
                            return trailingElement;
                        }
                        break;
                    default:
                        break;
                }
                return null;
            }

            void IAsnSerializable.Decode(byte[] data, int offset, int count)
            {
            }

            void IAsnSerializable.ProcessElements()
            {
            }

            /// <summary>
            /// Writes only the parts that exist, in parse order, so a parsed element re-encodes
            /// with the same members.
            /// </summary>
            void IAsnSerializable.Encode(AsnEncodingContext writer)
            {
                System.Collections.ArrayList elements = new System.Collections.ArrayList();

                elements.Add(value);

                if (optionalElement != null)
                    elements.Add(optionalElement);

                if (trailingElement != null)
                    elements.Add(trailingElement);

                writer.EncodeValues(AsnTag.Sequence, elements);
            }
        }
    }

    /// <summary>
    /// Holds content, digest algorithms with their digests, certificates, CRLs and signers. Binary
    /// serialization goes through GetObjectData and the private constructor.
    /// </summary>
    [Serializable()]
    internal class SignedData : IAsnSerializable, System.Runtime.Serialization.ISerializable
    {
        AsnInteger version;
        /// <summary>
        /// Index-aligned with digests: entry i of one belongs to entry i of the other. Every add
        /// and remove in this class touches both lists.
        /// </summary>
        DigestAlgorithmIdentifiers digestAlgorithms;
        /// <summary>
        /// Each entry is a byte array or null, computed from content.Content with the matching
        /// algorithm.
        /// </summary>
        System.Collections.ArrayList digests;
        ContentInfoContainer encapsulatedContent;
        CertificateCollection certificates;

        /// <summary>
        /// Read by Encode(Stream) to decide whether certificates is rebuilt from the signers.
        /// </summary>
        CertificateIncludeOption includeOption;

        RevocationListCollection crls;

        Quatezo.Security.Cryptography.Pkcs.SignerInfoCollection signerInfos;

        /// <summary>
        /// The message content. When detached, it must be supplied before Decode, because the
        /// encoding does not carry it.
        /// </summary>
        ContentInfo content;

        bool isDetached;

        OuterContentInfo outerContentInfo;

        ICertificateResolver verifier;

        bool silent;

        /// <summary>
        /// The OID of the encapsulated content, which may differ from content.ContentType until
        /// ProcessElements checks them.
        /// </summary>
        internal PkcsObjectIdentifier ContentType
        {
            get { return encapsulatedContent.ContentType.Oid; }
        }

        public CertificateIncludeOption IncludeOption
        {
            get { return includeOption; }
            set
            {
                includeOption = value;
            }
        }

        /// <summary>
        /// Setting a different resolver re-resolves every signer's certificate right away against a
        /// store built from the current certificates. Setting the same instance does nothing.
        /// </summary>
        public ICertificateResolver CertificateResolver
        {
            get { return verifier; }
            set
            {
                if (verifier != value)
                {
                    verifier = value;

                    // update every individual signer
                    using (CertificateStore certificateStore = new CertificateStore(certificates))
                    {
                        foreach (Quatezo.Security.Cryptography.Pkcs.SignerInfo signer in signerInfos)
                            signer.ResolveCertificate(certificateStore, verifier);
                    }
                }
            }
        }

        public bool Silent
        {
            get { return silent; }
            set { silent = value; }
        }

        public CertificateCollection Certificates
        {
            get { return certificates; }
        }

        public RevocationListCollection Crls
        {
            get { return crls; }
        }

        public Quatezo.Security.Cryptography.Pkcs.SignerInfoCollection SignerInfos
        {
            get { return signerInfos; }
        }

        public ContentInfo ContentInfo
        {
            get { return content; }
            // Refused once any signer is signed. The digest lists are cleared because the digests
            // no longer match the new content.
            set
            {
                for (int i = 0; i < signerInfos.Count; i++)
                {
                    if (signerInfos[i].HasSignature)
                        throw new System.Security.Cryptography.CryptographicException("Cannot change content of a message that was already signed.");
                }

                // isDetached is read here, so setting Detached after ContentInfo only takes effect
                // at encoding, where isDetached is checked again.
                encapsulatedContent = new ContentInfoContainer(value, isDetached);

                content = value;

                digestAlgorithms.InnerList.Clear();
                digests.Clear();
            }
        }

        /// <summary>
        /// Only records the flag. Encode drops the embedded content when it is true.
        /// </summary>
        public bool Detached
        {
            get { return isDetached; }
            set { isDetached = value; }
        }

        /// <summary>
        /// Looks up a cached digest by comparing OID strings. On a miss it rebuilds the identifier
        /// from its OID alone, hashes the whole content and caches the result. A null hash
        /// algorithm caches a null digest, so later lookups return that null without trying again.
        /// </summary>
        internal byte[] GetContentDigest(PkcsAlgorithmIdentifier digestAlgorithm)
        {
            int i;
            for (i = 0; i < digestAlgorithms.Count; i++)
            {
                if (digestAlgorithm.Oid.Value == digestAlgorithms[i].Oid.Value)
                    return (byte[])digests[i];
            }

            digestAlgorithm = new PkcsAlgorithmIdentifier(digestAlgorithm.Oid);

            System.Security.Cryptography.HashAlgorithm hashAlgorithm = digestAlgorithm.CreateHashAlgorithm();

            // content must be non-null here; the whole byte array is hashed.
            byte[] digest = (hashAlgorithm == null) ? null : hashAlgorithm.ComputeHash(content.Content, 0, content.Content.Length);

            digestAlgorithms.Add(digestAlgorithm);
            digests.Add(digest);

            return digest;
        }

        public void Sign()
        {
            Sign(Quatezo.Security.Cryptography.Pkcs.SigningOptions.Default);
        }

        /// <summary>
        /// Signers that already hold a signature are skipped, so calling Sign again after adding a
        /// signer signs only the new one.
        /// </summary>
        public void Sign(Quatezo.Security.Cryptography.Pkcs.SigningOptions options)
        {
            for (int i = 0; i < signerInfos.Count; i++)
            {
                if (signerInfos[i].HasSignature)
                    continue;

                signerInfos[i].Sign(options);
            }
        }

        public Quatezo.Security.Cryptography.Pkcs.SignatureValidationResult Validate()
        {
            return Validate(false, Quatezo.Security.Certificates.CertificateVerificationOptions.Default);
        }

        /// <summary>
        /// Every signer is validated with the same flags, and each result is merged into one
        /// report. A message with no signers is an error rather than a passing result.
        /// </summary>
        public Quatezo.Security.Cryptography.Pkcs.SignatureValidationResult Validate(bool verifySignatureOnly, Quatezo.Security.Certificates.CertificateVerificationOptions options)
        {
            if (signerInfos.Count == 0)
                throw new System.Security.Cryptography.CryptographicException("The message is not signed by any signers.");

            // if there are several signers, we may need to combine their reports into a single report
            // otherwise, verification status for some signers will spoil the status for others

            Quatezo.Security.Cryptography.Pkcs.SignatureValidationResult combinedResult = new Quatezo.Security.Cryptography.Pkcs.SignatureValidationResult();

            foreach (Quatezo.Security.Cryptography.Pkcs.SignerInfo signer in signerInfos)
            {
                Quatezo.Security.Cryptography.Pkcs.SignatureValidationResult result = signer.Validate(verifySignatureOnly, options);
                combinedResult.Merge(result);
            }

            return combinedResult;
        }

        void IAsnSerializable.Parse(AsnTag tagClass, bool constructed, int tag)
        {
            AsnSerializer.CheckTag(AsnTag.Sequence, tagClass, constructed);
        }

        /// <summary>
        /// Tag values 65536 and 65537 are paired with implicit tags 0 and 1. Certificates parse
        /// into the collection Reset created, while CRLs get a fresh collection, so only parsed
        /// CRLs remain.
        /// </summary>
        IAsnSerializable IAsnSerializable.GetElementToParse(AsnTag tagClass, bool constructed, int tag)
        {
            switch (tag)
            {
                case 0:		return version;
                case 1:		return digestAlgorithms;
                case 2:		encapsulatedContent = new ContentInfoContainer(); return encapsulatedContent;
                case 65536:	return new AsnImplicitTaggedValue(certificates, 0, AsnTag.SetOf);
                case 65537:
                    crls = new RevocationListCollection();
                    return new AsnImplicitTaggedValue(crls, 1, AsnTag.SetOf);
                case 3:		return signerInfos;
                default:	break;
            }
            return null;
        }

        void IAsnSerializable.Decode(byte[] data, int offset, int count)
        {
        }

        /// <summary>
        /// With no embedded content the message is detached: content set before Decode (for example
        /// by the serialization constructor) is kept and its type must match the encapsulated type.
        /// With embedded content, content is rebuilt from it. Digests are then recomputed for every
        /// parsed algorithm, and signers are bound to this object and resolved against the parsed
        /// certificates.
        /// </summary>
        void IAsnSerializable.ProcessElements()
        {
            if (encapsulatedContent.Content == null)
            {
                if (content == null)
                    content = new ContentInfo(new byte[] { });

                // detached
                if (content.ContentType.Value != encapsulatedContent.ContentType.Oid.Value)
                    throw new System.Security.Cryptography.CryptographicException("Detached content type does not correspond to encapsulated content type.");

                isDetached = true;
            }
            else
            {
                isDetached = false;
                content = new ContentInfo(encapsulatedContent.ContentType.Oid, encapsulatedContent.Content);
            }

            // Rebuilds digests in the same order as digestAlgorithms to keep the two lists
            // aligned.
            for (int i = 0; i < digestAlgorithms.Count; i++)
            {
                System.Security.Cryptography.HashAlgorithm hashAlgorithm = digestAlgorithms[i].CreateHashAlgorithm();

                byte[] digest = (hashAlgorithm == null) ? null : hashAlgorithm.ComputeHash(content.Content, 0, content.Content.Length);

                digests.Add(digest);
            }

            using (CertificateStore certificateStore = new CertificateStore(certificates))
            {
                foreach (Quatezo.Security.Cryptography.Pkcs.SignerInfo signer in signerInfos)
                {
                    signer.SetOwner(this);

                    signer.ResolveCertificate(certificateStore, verifier);
                }
            }
        }

        /// <summary>
        /// The version is 3 for any content type other than the OID checked here. For that OID it
        /// is 1, unless some signer reports version 3. Example: content of that type with signers
        /// at versions 1 and 3 gives 3.
        /// </summary>
        void IAsnSerializable.Encode(AsnEncodingContext writer)
        {
            int versionNumber;

            if (encapsulatedContent.ContentType.Oid.Value != "1.2.840.113549.1.7.1")
                versionNumber = 3;
            else
            {
                versionNumber = 1;

                foreach (Quatezo.Security.Cryptography.Pkcs.SignerInfo signer in signerInfos)
                {
                    if (signer.Version == 3)
                    {
                        versionNumber = 3;
                        break;
                    }
                }
            }

            version = new AsnInteger(versionNumber);

            // Detached or missing content leaves the encoded encapsulated element without content.
            if (isDetached || content == null)
                encapsulatedContent.Content = null;
            else
                encapsulatedContent.Content = content.Content;

            System.Collections.ArrayList elements = new System.Collections.ArrayList();
            elements.Add(version);
            elements.Add(digestAlgorithms);
            elements.Add(encapsulatedContent);

            // Certificates and CRLs are written only when non-empty, so an empty collection leaves
            // out the tagged element entirely.
            if (certificates != null && certificates.Count > 0)
                elements.Add(new AsnImplicitTaggedValue(certificates, 0, AsnTag.SetOf));

            if (crls != null && crls.Count > 0)
                elements.Add(new AsnImplicitTaggedValue(crls, 1, AsnTag.SetOf));

            elements.Add(signerInfos);

            writer.EncodeValues(AsnTag.Sequence, elements);
        }

        /// <summary>
        /// Reset replaces every collection first, so the parse starts from empty state and discards
        /// signers and certificates held before.
        /// </summary>
        System.IO.Stream CreateDecodingStream()
        {
            Reset();
            return new AsnSerializer(outerContentInfo);
        }

        /// <summary>
        /// The whole buffer goes through the decoding stream, and Close ends the input.
        /// </summary>
        public void Decode(byte[] encodedMessage)
        {
            if (encodedMessage == null)
                throw new System.ArgumentNullException("encodedMessage");

            System.IO.Stream decoder = CreateDecodingStream();

            decoder.Write(encodedMessage, 0, encodedMessage.Length);

            decoder.Close();
        }

        public byte[] Encode()
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            Encode(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Parses only the outer wrapper into a fresh OuterContentInfo and compares its type with
        /// the OID that Reset gives the outer wrapper.
        /// </summary>
        public static bool IsSignedData(byte[] data, int offset, int count)
        {
            OuterContentInfo contentInfo = new OuterContentInfo();
            AsnSerializer.Deserialize(contentInfo, data, offset, count);

            return contentInfo.ContentType.Value == "1.2.840.113549.1.7.2";
        }

        /// <summary>
        /// Reads the input in 1024-byte chunks until Read returns 0. The caller's stream is closed
        /// afterwards.
        /// </summary>
        public void Decode(System.IO.Stream input)
        {
            if (input == null)
                throw new System.ArgumentNullException("input");

            Reset();

            byte[] buffer = new byte[1024];
            System.IO.Stream decoder = CreateDecodingStream();

            while (true)
            {
                int read = input.Read(buffer, 0, buffer.Length);
                if (read == 0)
                    break;

                decoder.Write(buffer, 0, read);
            }

            decoder.Close();
            input.Close();
        }

        /// <summary>
        /// Fails unless every signer is signed. It may rebuild certificates, then drops digest
        /// algorithms no signer uses, then writes the outer wrapper.
        /// </summary>
        public void Encode(System.IO.Stream output)
        {
            if (output == null)
                throw new System.ArgumentNullException("output");

            for (int i = 0; i < signerInfos.Count; i++)
            {
                if (!signerInfos[i].HasSignature)
                    throw new System.Security.Cryptography.CryptographicException("Some of the signers don't have a signature. Please call the Sign method prior to encoding the data.");
            }

            // With option Unchanged the certificate collection is left untouched. Any other option first
            // calls Clear on the collection. Option None goes no further, while every other
            // option then has each signer add its own certificates and CRLs.
            if (includeOption != CertificateIncludeOption.Unchanged && signerInfos.Count > 0)
            {
                certificates.Clear();

                // None stops after the clear, which leaves the encoded message with no
                // certificates, since empty collections are skipped.
                if (includeOption != CertificateIncludeOption.None)
                {
                    // include the certificates and CRLs of each signer

                    for (int i = 0; i < signerInfos.Count; i++)
                        signerInfos[i].AddCertificates(certificates, includeOption);
                }
            }

            // remove hashes for non-included signers

            for (int i = 0; i < digestAlgorithms.Count; i++)
            {
                PkcsAlgorithmIdentifier digestAlgorithm = digestAlgorithms[i];

                bool used = false;

                for (int j = 0; j < signerInfos.Count; j++)
                {
                    if (signerInfos[j].UsesDigestAlgorithm(digestAlgorithm))
                    {
                        used = true;
                        break;
                    }
                }

                // RemoveAt shifts later entries down, so i-- re-checks the same index. Example:
                // with [A, B, C] and B unused, B goes at i=1, i drops to 0, the loop raises it to
                // 1, and C is checked there.
                if (!used)
                {
                    digestAlgorithms.RemoveAt(i);
                    digests.RemoveAt(i);
                    i--;
                }
            }

            AsnEncodingContext writer = new AsnEncodingContext(output);

            writer.Encode(outerContentInfo);
            writer.Flush();
        }

        /// <summary>
        /// The chained constructor sets defaults and calls Reset. Detached content is restored
        /// before Decode so ProcessElements finds content to compare and keep. silent and
        /// includeOption survive because Decode does not touch them.
        /// </summary>
        SignedData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : this(null, false)
        {
            silent = info.GetBoolean("silent");

            includeOption = (CertificateIncludeOption)info.GetValue("includeOption", typeof(CertificateIncludeOption));

            isDetached = info.GetBoolean("detached");

            string oid;
            byte[] contentBytes;

            if (isDetached)
            {
                oid = info.GetString("oid");
                contentBytes = (byte[])info.GetValue("content", typeof(byte[]));

                content = new ContentInfo(new PkcsObjectIdentifier(oid), contentBytes);

                encapsulatedContent = new ContentInfoContainer(content, isDetached);
            }

            byte[] data = (byte[])info.GetValue("data", typeof(byte[]));

            Decode(data);
        }

        /// <summary>
        /// Encodes outerContentInfo directly, without the signature check, certificate rebuild and
        /// digest pruning of Encode(Stream). Detached content is stored separately because the
        /// encoding omits it.
        /// </summary>
        [System.Security.SecurityCritical]
        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("silent", silent);

            info.AddValue("includeOption", includeOption);

            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            AsnEncodingContext writer = new AsnEncodingContext(stream);
            writer.Encode(outerContentInfo);
            writer.Flush();

            byte[] data = stream.ToArray();

            info.AddValue("data", data);
            info.AddValue("detached", isDetached);
            if (isDetached)
            {
                info.AddValue("oid", content.ContentType.Value);
                info.AddValue("content", content.Content);
            }
        }

        /// <summary>
        /// Detaches old signers from this owner and replaces every collection. Content,
        /// encapsulatedContent, flags and the resolver are kept.
        /// </summary>
        void Reset()
        {
            if (signerInfos != null)
            {
                for (int i = 0; i < signerInfos.Count; i++)
                    signerInfos[i].SetOwner(null);
            }

            version = new AsnInteger(0);

            signerInfos = new Quatezo.Security.Cryptography.Pkcs.SignerInfoCollection(this);

            digestAlgorithms = new DigestAlgorithmIdentifiers();
            digests = new System.Collections.ArrayList();

            crls = new RevocationListCollection();
            certificates = new CertificateCollection();

            outerContentInfo = new OuterContentInfo(this, new PkcsObjectIdentifier("1.2.840.113549.1.7.2"));
        }

        /// <summary>
        /// The copy has its own collections, encapsulated content and signers (each cloned with the
        /// copy as owner). Certificates, digest algorithms and digest arrays are the same objects
        /// as the original's. Embedded content shares bytes with the copy's own encapsulated
        /// content, while detached content bytes are cloned.
        /// </summary>
        public SignedData Clone()
        {
            SignedData copy = new SignedData();

            foreach (Quatezo.Security.Certificates.CertificateWrapper certificate in certificates)
                copy.certificates.Add(certificate);

            copy.includeOption = includeOption;
            copy.crls = crls.Clone();

            copy.encapsulatedContent = encapsulatedContent.DeepCopy();

            if (content != null)
            {
                if (encapsulatedContent.Content != null)
                    copy.content = new ContentInfo(content.ContentType, copy.encapsulatedContent.Content);
                else
                    copy.content = new ContentInfo(content.ContentType, (byte[])content.Content.Clone());
            }

            foreach (Quatezo.Security.Cryptography.Pkcs.SignerInfo signer in signerInfos)
                copy.signerInfos.InnerList.Add(signer.Clone(copy));

            copy.isDetached = isDetached;

            copy.verifier = verifier;
            copy.silent = silent;

            foreach (PkcsAlgorithmIdentifier digestAlgorithm in digestAlgorithms)
                copy.digestAlgorithms.Add(digestAlgorithm);

            foreach (byte[] digest in digests)
                copy.digests.Add(digest);

            return copy;
        }

        /// <summary>
        /// Starts with null content, the state used before Decode or the serialization constructor
        /// fill it.
        /// </summary>
        public SignedData()
            : this(null, false)
        {
        }

        public SignedData(ContentInfo contentInfo)
            : this(contentInfo, false)
        {
        }

        /// <summary>
        /// The default include option is E. The verifier default is taken from CertificateResolverFactory.
        /// </summary>
        public SignedData(ContentInfo contentInfo, bool detached)
        {
            // Reset runs after these defaults and leaves them in place. contentInfo may be null,
            // as the parameterless constructor passes.
            includeOption = CertificateIncludeOption.ExcludeRoot;
            verifier = CertificateResolverFactory.Default;

            Reset();

            content = contentInfo;
            encapsulatedContent = new ContentInfoContainer(content, detached);
            isDetached = detached;
        }
    }
}
