/*
 * Holds the fixed English message texts of the mail code as constants, grouped under short
 * comments naming the part each group belongs to. Most are complete sentences; those containing
 * {0} are composite format strings that need exactly one argument through string.Format before
 * use. The class is sealed and its constructor private, so it is never instantiated and serves
 * only to hold names.
 */
namespace Quatezo.Mail
{
    internal sealed class MailStrings
    {
        /// <summary>
        /// Being const, each text is copied into the code that reads it at compile time, so
        /// changing one takes effect only after rebuilding.
        /// </summary>
        public const string InvalidArgumentType = "Invalid argument type.";

        public const string InvalidItemType = "Invalid item type in the collection.";
        public const string NullItemInCollection = "Null item is present in the collection.";

        // Errors
        public const string CannotDeterminePickupDirectory = "Unable to determine pickup directory. Please specify it manually.";
        /// <summary>
        /// One slot for the directory: string.Format(PickupDirectoryNotFound, "drop") gives "Pickup
        /// directory 'drop' not found."
        /// </summary>
        public const string PickupDirectoryNotFound = "Pickup directory '{0}' not found.";

        // Base64 parser
        public const string InvalidCharacterAtPosition = "Invalid character at position {0}.";
        // stream writer
        public const string StreamNotWritable = "Stream is not writable.";
        // UU decoder
        public const string UUEncodeDeclaredLengthNotEncoded = "Invalid UUEncode line '{0}'. Declared data length not encoded.";
        /// <summary>
        /// Like the UUEncode text above it, {0} receives the rejected line, shown between single
        /// quotes.
        /// </summary>
        public const string UUEncodeLengthNotMultipleOfFour = "Invalid UUEncode line '{0}'. Data length is not a multiple of 4.";
        // SmtpClient
        public const string UnspecifiedMailError = "Unspecified mail error.";

        public const string ServerTypeNotSpecified = "Server type not specified.";

        public const string CannotChangeReadOnlyMessage = "Cannot change read-only message.";

        // embedded message
        public const string CircularEmbeddedMessage = "Adding this embedded message to the list would lead to circular dependancy.";
        public const string EmbeddedMessageContentNotWritable = "Accessing writable content stream of attached embedded message is not supported.";

        // messages
        public const string CannotModifyUnparsedMessage = "Modifying message content is not possible for messages loaded without parsing the MIME tree.";

        // TNEF
        public const string InvalidTnefMessage = "Invalid TNEF message.";
        /// <summary>
        /// The TNEF texts down to UnknownTnefCompressionType have no slots and can be passed to an
        /// exception as they are.
        /// </summary>
        public const string InvalidTnefMessagePart = "Invalid TNEF message part.";
        public const string UnknownTnefType = "Unknown TNEF type.";
        public const string InvalidTnefMultiValue = "Invalid TNEF multi value.";
        public const string TnefOleDateNotSupported = "TNEF OLE DATE not supported yet.";
        public const string UnknownTnefCompressionType = "Unknow TNEF compression type tag.";
        /// <summary>
        /// Has no slot, so the path itself is not part of the message.
        /// </summary>
        public const string InvalidLocalPath = "Local path is not a file path or you do not have permission to access it.";

        public const string MsgFileConstructionError = "Error while constructing compound MSG file.";
        public const string MsgFileParsingError = "Error while parsing compound MSG file.";

        // Signer/Verifier
        public const string InvalidSignatureStyle = "Invalid signature style.";
        public const string CannotValidateUnsignedMessage = "Cannot validate a message that is not signed.";
        public const string MessageNotSigned = "The message is not signed.";
        public const string MessageAlreadySigned = "The message has already been signed.";

        // Decryptor
        public const string MessageNotEncrypted = "The message is not encrypted.";
        public const string MessageAlreadyEncrypted = "The message has already been encrypted.";

        // Encryptor
        public const string SignedContentModified = "Cannot save or encrypt the message because the signed content has been modified. Remove the signature first.";
        /// <summary>
        /// Counterpart texts: this one for encrypting without recipients, the next for signing
        /// without signers.
        /// </summary>
        public const string RecipientsRequired = "One or more recipients have to be specified to be able to encrypt the message.";
        public const string SignersRequired = "One or more signers have to be specified to be able to sign the message.";
        public const string InvalidEncryptionAlgorithm = "Invalid encryption algorithm.";

        // Normal message
        public const string MissingEnvelopedContentInfo = "Missing enveloped content info. This should never happen.";

        private MailStrings()
        {
        }
    }
}
