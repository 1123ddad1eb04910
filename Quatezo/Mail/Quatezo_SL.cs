namespace Quatezo.Mail
{
    /// <summary>
    /// Holds only constants. C# copies each const value into the code that uses it at compile time,
    /// so an edited text reaches callers only when they are rebuilt.
    /// </summary>
    internal sealed class Quatezo_SL
    {
        public const string Quatezo_EZF = "Invalid argument type.";

        public const string Quatezo_RTF = "Invalid item type in the collection.";
        public const string Quatezo_QTF = "Null item is present in the collection.";

        // Errors
        public const string Quatezo_A9F = "Unable to determine pickup directory. Please specify it manually.";
        /// <summary>
        /// The {0} placeholder takes the pickup directory path through string.Format, so keep
        /// exactly one placeholder or the callers' arguments stop matching.
        /// </summary>
        public const string Quatezo_B9F = "Pickup directory '{0}' not found.";

        // Base64 parser
        public const string Quatezo_VUF = "Invalid character at position {0}.";
        // stream writer
        public const string Quatezo_MJF = "Stream is not writable.";
        // UU decoder
        public const string Quatezo_D9F = "Invalid UUEncode line '{0}'. Declared data length not encoded.";
        /// <summary>
        /// {0} takes the rejected UUEncode line. Each 3 data bytes encode as 4 characters, so 45
        /// bytes become 60 characters.
        /// </summary>
        public const string Quatezo_E9F = "Invalid UUEncode line '{0}'. Data length is not a multiple of 4.";
        // SmtpClient
        public const string Quatezo_M2F = "Unspecified mail error.";

        public const string Quatezo_F9F = "Server type not specified.";

        public const string Quatezo_OTF = "Cannot change read-only message.";

        // embedded message
        public const string Quatezo_KVF = "Adding this embedded message to the list would lead to circular dependancy.";
        public const string Quatezo_HUF = "Accessing writable content stream of attached embedded message is not supported.";

        // messages
        public const string Quatezo_G3F = "Modifying message content is not possible for messages loaded without parsing the MIME tree.";

        // TNEF
        public const string Quatezo_T4F = "Invalid TNEF message.";
        public const string Quatezo_G9F = "Invalid TNEF message part.";
        public const string Quatezo_H9F = "Unknown TNEF type.";
        public const string Quatezo_I9F = "Invalid TNEF multi value.";
        public const string Quatezo_J9F = "TNEF OLE DATE not supported yet.";
        public const string Quatezo_K9F = "Unknow TNEF compression type tag.";
        public const string Quatezo_VYC = "Local path is not a file path or you do not have permission to access it.";

        public const string Quatezo_X4F = "Error while constructing compound MSG file.";
        public const string Quatezo_J4F = "Error while parsing compound MSG file.";

        // Signer/Verifier
        public const string Quatezo_O8F = "Invalid signature style.";
        public const string Quatezo_R8F = "Cannot validate a message that is not signed.";
        public const string Quatezo_D8F = "The message is not signed.";
        public const string Quatezo_N8F = "The message has already been signed.";

        // Decryptor
        public const string Quatezo_C8F = "The message is not encrypted.";
        public const string Quatezo_I8F = "The message has already been encrypted.";

        // Encryptor
        public const string Quatezo_F4F = "Cannot save or encrypt the message because the signed content has been modified. Remove the signature first.";
        public const string Quatezo_H8F = "One or more recipients have to be specified to be able to encrypt the message.";
        public const string Quatezo_L8F = "One or more signers have to be specified to be able to sign the message.";
        public const string Quatezo_G8F = "Invalid encryption algorithm.";

        // Normal message
        public const string Quatezo_Y2F = "Missing enveloped content info. This should never happen.";

        /// <summary>
        /// The private constructor stops anyone creating an instance, since the class holds nothing
        /// but constants.
        /// </summary>
        private Quatezo_SL()
        {
        }
    }
}
