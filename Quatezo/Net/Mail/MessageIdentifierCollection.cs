using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// A collection of MessageIdentifier values
	/// </summary>
	/// <remarks>
	/// From RFC 2822:
	/// <code>
	///		obs-msg-ids = obs-phrase *("," obs-phrase)
	///		obs-return = "Return-Path" HCOLON "<" obs-angle-addr ">" CRLF
	///		msg-id          =   [CFWS] "<" id-left "@" id-right ">" [CFWS]
	///
	///		id-left         =   dot-atom-text / no-fold-quote / obs-id-left
	///		id-right        =   dot-atom-text / no-fold-literal / obs-id-right
	///	
	///		no-fold-quote   =   DQUOTE *(qtext/quoted-pair) DQUOTE
	///		no-fold-literal =   "[" *(dtext / quoted-pair) "]"
	/// </code>
	/// </remarks>
	[Serializable]
	public sealed class MessageIdentifierCollection : MailHeaderValueCollection, IEnumerable<MessageIdentifier>
	{
		#region Public constructors

		/// <summary>
		/// Default c'tor
		/// </summary>
		public MessageIdentifierCollection()
			: base( typeof( MessageIdentifier ) )
		{
		}

		// private c'tor for serialization purposes only
		private MessageIdentifierCollection( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

		#endregion

		#region Public operators

		/// <summary>
		/// Converts a MessageIdentifier to a MessageIdentifierCollection
		/// </summary>
		/// <param name="messageId">MessageIdentifier</param>
		public static implicit operator MessageIdentifierCollection( MessageIdentifier messageId )
		{
			if ( messageId == null )
			{
				throw new ArgumentNullException( "messageId" );
			}
			MessageIdentifierCollection list = new MessageIdentifierCollection();
			// The argument was checked just above, so the internal add is used directly.
			list._Add_( messageId );
			return list;
		} // operator MessageIdentifierCollection

		/// <summary>
		/// Converts a string to a MessageIdentifierCollection value by parsing the
		/// specified string for message identifiers.
		/// </summary>
		/// <param name="messageIDs">List of message IDs.</param>
		/// <exception cref="ArgumentNullException">Value parameter is null.</exception>
		/// <exception cref="ParseException">Message ID list contains invalid entries.</exception>
		public static implicit operator MessageIdentifierCollection( string messageIDs )
		{
			if ( messageIDs == null )
			{
				throw new ArgumentNullException( "messageIDs" );
			}
			// All parsing is done by the private parsing constructor, which reads identifiers from
			// the wrapped text.
			return new MessageIdentifierCollection( new PString( messageIDs ) );
		} // op Implicit

		#endregion

		#region Public methods

		/// <summary>
		/// Adds a new message ID to the collection.
		/// </summary>
		/// <param name="messageId">message-id field value.</param>
		/// <returns>Position into which the new element was inserted.</returns>
		/// <exception cref="ArgumentNullException"><i>messageId</i> is a null reference.</exception>
		public int Add( MessageIdentifier messageId )
		{
			if ( messageId == null )
			{
				throw new ArgumentNullException( "messageId" );
			}

			return _Add_( messageId );
		}

		/// <summary>
		/// Gets or sets the item at the specified index.
		/// </summary>
		/// <exception cref="ArgumentNullException">Value cannot be a null reference.</exception>
		new public MessageIdentifier this[ int index ]
		{
			get
			{
				return ( MessageIdentifier )base[ index ];
			}
			set
			{
				if ( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				// Null is rejected here and in Add, so every stored item is non-null, which
				// ToString and Encode rely on when they call members of each item without a check.
				base[ index ] = value;
			}
		}

		/// <summary>
		/// Returns the message ID list as a space-delimited string of each MessageIdentifier item.
		/// </summary>
		/// <returns>Space-delimited list of message IDs.</returns>
		public override string ToString()
		{
			// Since older Internet mail formats use only an
			// unstructured list for specifying message
			// identifiers, white space MAY be used between each
			// message id as well as CFWS.  In addition folding
			// MAY be used anywhere that white space can occur.
			// (Read obsolete syntax from RFC 2822 section 4.5.4.)

			StringBuilder builder = new StringBuilder();

			// A space is written before every item except the first, so there is no leading or
			// trailing space; for example three ids give "a b c", and an empty collection gives an
			// empty string.
			bool firstTime = true;
			foreach ( MessageIdentifier id in this )
			{
				if ( !firstTime )
				{
					builder.Append( ' ' );
				}
				firstTime = false;

				builder.Append( id.ToString() );
			}

			return builder.ToString();
		} // ToString

		/// <summary>
		/// Encodes the whole MessageIdentifier list to the specified writer.
		/// </summary>
		/// <param name="writer">Writer to use.</param>
		/// <exception cref="ArgumentNullException"><i>writer</i> is a null reference.</exception>
		public override void Encode( TextWriter writer )
		{
			if ( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

			// The same separator rule as ToString applies, and an empty collection writes nothing.
			bool firstTime = true;
			foreach ( MessageIdentifier id in this )
			{
				if ( !firstTime )
				{
					writer.Write( ' ' );
				}
				firstTime = false;

				id.Encode( writer );
			}
		}

		#endregion

		#region Internal methods

		// Parses message ids from a string
		private MessageIdentifierCollection( PString header ) : this()
		{
			// The loop stops only at end of input or when parsing throws.
			while ( true )
			{
				// This runs before the end-of-input check on every pass, so a comma or semicolon
				// may come before each identifier.
				header.ParseCharacter( ',', ';' );

				// Parse the value
				if ( header.Eof )
				{
					return;
				}

				// A malformed entry throws out of the constructor, so the caller never receives a
				// partly filled collection.
				MessageIdentifier id = ( MessageIdentifier )
					MessageIdentifier.Parse( header, false );

				_Add_( id );
			} // while( true )
		} // c'tor

		// Header parser
		internal static IMailHeader Parse( PString header )
		{
			return new MessageIdentifierCollection( header );
		} // Parse

		#endregion

		#region IEnumerable<MessageIdentifier> Members

		/// <summary>
		/// Returns an enumerator that can iterate through the MessageIdentifierCollection.
		/// </summary>
		/// <returns>Typed enumerator over the message IDs.</returns>
		IEnumerator<MessageIdentifier> IEnumerable<MessageIdentifier>.GetEnumerator()
		{
			// This adapts the base class's untyped enumerator so foreach can yield
			// MessageIdentifier items.
			return EnumerableHelper.As<MessageIdentifier>( GetEnumerator() );
		}

		/// <summary>
		/// Copies the entire MessageIdentifierCollection to a one-dimensional
		/// System.Array, starting at the specified index of the target array.
		/// </summary>
		/// <param name="array">System.Array</param>
		/// <param name="index">Index</param>
		public void CopyTo( MessageIdentifier[] array, int index )
		{
			base.CopyTo( array, index );
		}

		#endregion
	} // class MessageIdentifierCollection
}
