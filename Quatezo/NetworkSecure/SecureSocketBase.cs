/*
 * Runs a TLS/SSL record layer over a BaseSocket. ReceiveRecord reads raw bytes into
 * _receiveBuffer, cuts out one record and decrypts it with the current read cipher.
 * ProcessIncoming then routes the record by content type: to handshake reassembly, to alert
 * pairing, to the ChangeCipherSpec cipher switch, or into the plaintext buffer that Receive
 * drains. Outgoing data goes through SendRecord, which splits, frames and encrypts it into
 * _sendBuffer, and then Flush, which writes that buffer to the socket. Negotiate calls the
 * subclass's StartNegotiation and keeps calling ProcessIncoming until CompleteNegotiation clears
 * the negotiating flag. Errors pass through HandleError, which marks the connection closed, tries
 * to send a fatal alert and returns a TlsSslException for the caller to throw.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quatezo.Diagnostics;
using Quatezo.Net;

namespace Quatezo.NetworkSecure
{
    /// <summary>
    /// Derived classes supply the handshake and alert logic and the start of negotiation; this base
    /// class owns framing, encryption calls, buffering, locking and the connection state.
    /// </summary>
    internal abstract class SecureSocketBase
    {
        /// <summary>
        /// 16384 is 2^14; SendRecord splits any larger payload into chunks of this size, one record
        /// per chunk.
        /// </summary>
        public const int MaxFragmentLength = 16384; // This value controls maximal size of application data fragment.
        /// <summary>
        /// 17408 is 16384 + 1024.
        /// </summary>
        public const int MaxRecordLength = 17408; // This value controls maximal size of TLS record.
        /// <summary>
        /// 18432 is 16384 + 2048.
        /// </summary>
        public const int MaxCiphertextLength = 18432;
        /// <summary>
        /// 18437 is MaxCiphertextLength plus the 5-byte record header; it sizes every record array
        /// and is the upper bound ReceiveRecord accepts for a record length.
        /// </summary>
        public const int MaxBufferLength = 18437; // This value controls maximal size of TLS record buffers.
        /// <summary>
        /// Versions are stored as major &lt;&lt; 8 | minor and written as bytes 1 and 2 of each
        /// outgoing record header.
        /// </summary>
        private const int Ssl30Version = 0x0300;
        private const int Tls10Version = 0x0301;
        private const int Tls11Version = 0x0302;
        private TlsSslEventDispatcher _dispatcher;
        private BaseSocket _socket;
        /// <summary>
        /// Set to Environment.TickCount by ResetActivity before each receive or negotiation loop.
        /// </summary>
        private int _lastActivity;
        /// <summary>
        /// Milliseconds; ReceiveData compares it with the TickCount difference measured since it
        /// started waiting, unless it was told to wait without limit.
        /// </summary>
        private int _timeout;
        private SecureSocketState _state;
        private TlsSslParameters _parameters;
        /// <summary>
        /// The subclass sets the pending ciphers; the read one becomes active when a
        /// ChangeCipherSpec arrives and the write one when a ChangeCipherSpec is sent.
        /// </summary>
        private RecordCipher _pendingReadCipher;
        private RecordCipher _pendingWriteCipher;
        /// <summary>
        /// Number of valid raw bytes at the start of _receiveBuffer; this can cover more than one
        /// record, and the surplus is kept for the next call.
        /// </summary>
        private int _receivedLength;
        /// <summary>
        /// True from Negotiate until CompleteNegotiation; Send waits while it is set, and Unprotect
        /// refuses to run.
        /// </summary>
        private bool _negotiating;
        /// <summary>
        /// Set by SendRecord once encrypted bytes are queued and cleared by Flush; Unprotect reads
        /// it.
        /// </summary>
        private bool _sending; // Sending is in progress.
        private bool _receiving; // Receiving is in progress.
        /// <summary>
        /// While set, SendAlert does not treat the alert as closing. If the socket is not to stay
        /// open, SendAlert sets the state to NotSecured and sends nothing.
        /// </summary>
        private bool _silentUnprotect; // Silent unprotect request.
        /// <summary>
        /// When set, SendRecord puts an empty encrypted ApplicationData record in front of every
        /// ApplicationData record.
        /// </summary>
        protected bool _insertEmptyFragments; // Insert empty application data fragments.
        /// <summary>
        /// Starts as the highest version the parameters allow; ReceiveRecord may replace it with
        /// the peer's version while negotiating.
        /// </summary>
        private int _protocolVersion;
        /// <summary>
        /// Makes sure the Closed event is raised at most once, however many paths reach
        /// ReportClosed.
        /// </summary>
        private bool _closedReported;

        /// <exception cref="TlsSslException" />
        protected abstract void ProcessHandshakeMessage(byte[] buffer, int offset, int count);

        /// <exception cref="TlsSslException" />
        protected abstract void ProcessAlert(byte[] buffer, int offset, int count);
        /// <summary>
        /// Negotiate calls this once, after its optional early read and before it starts processing
        /// incoming records.
        /// </summary>
        protected abstract void StartNegotiation();

        /// <summary>
        /// These helpers write to XTrace under the "SecureSocket" category; this overload also
        /// records a byte range, used for packet dumps.
        /// </summary>
        protected void TraceMessage(TraceEventType eventType, string message, byte[] buffer, int offset, int count)
        {
            XTrace.WriteLine(null, this, eventType, 0, message, "SecureSocket", buffer, offset, count);
        }

        protected void TraceMessage(TraceEventType eventType, string format, params object[] args)
        {
            XTrace.WriteLine(null, this, eventType, "SecureSocket", 0, format, args);
        }

        protected void TraceMessage(TraceEventType eventType, string message)
        {
            XTrace.WriteLine(null, this, eventType, 0, message, "SecureSocket");
        }

        /// <summary>
        /// Picks the highest enabled protocol; for example, TLS10 | SSL30 gives 0x0301. If none of
        /// the three flags is set, it throws a ProtocolVersion exception.
        /// </summary>
        protected SecureSocketBase(TlsSslEventDispatcher dispatcher, BaseSocket socket, TlsSslParameters parameters)
        {
            _dispatcher = dispatcher;
            _socket = socket;
            _parameters = parameters;

            var protocols = _parameters.GetProtocols();

            if ((protocols & TlsSslProtocol.TLS11) != 0)
            {
                _protocolVersion = Tls11Version;
            }
            else if ((protocols & TlsSslProtocol.TLS10) != 0)
            {
                _protocolVersion = Tls10Version;
            }
            else if ((protocols & TlsSslProtocol.SSL30) != 0)
            {
                _protocolVersion = Ssl30Version;
            }
            else
            {
                throw new TlsSslException(AlertDescription.ProtocolVersion, "Disallowed TLS/SSL protocol version.");
            }
        }

        public BaseSocket Socket
        {
            get { return _socket; }
        }

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public TlsSslParameters Parameters
        {
            get { return _parameters; }
        }

        public SecureSocketState State
        {
            get { return _state; }
        }

        /// <summary>
        /// Test-and-set under _stateLock: it returns false if the state is already Negotiating, so
        /// two callers cannot both enter negotiation.
        /// </summary>
        protected bool BeginNegotiation()
        {
            lock (_stateLock)
            {
                if (_state == SecureSocketState.Negotiating)
                {
                    return false;
                }

                _state = SecureSocketState.Negotiating;
            }

            return true;
        }

        /// <summary>
        /// Stays true after closing as long as decrypted application data is still buffered, so
        /// readers can drain what is left.
        /// </summary>
        public bool Connected
        {
            get
            {
                lock (_stateLock)
                {
                    return _state != SecureSocketState.Closed || _applicationData.Length > 0;
                }
            }
        }

        internal RecordCipher PendingReadCipher
        {
            get { return _pendingReadCipher; }
            set { _pendingReadCipher = value; }
        }

        internal RecordCipher PendingWriteCipher
        {
            get { return _pendingWriteCipher; }
            set { _pendingWriteCipher = value; }
        }

        internal RecordCipher ReadCipher
        {
            get { return _readCipher; }
        }

        /// <summary>
        /// RecordCipher.Null leaves records unchanged; ProcessApplicationData rejects any data that
        /// arrives while this is still the read cipher.
        /// </summary>
        private RecordCipher _readCipher = RecordCipher.Null;

        internal RecordCipher WriteCipher
        {
            get { return _writeCipher; }
        }

        private RecordCipher _writeCipher = RecordCipher.Null;

        /// <summary>
        /// Holds handshake bytes across records, because one message may span several records and
        /// one record may hold several messages.
        /// </summary>
        private readonly BufferStream _handshakeBuffer = new BufferStream();
        /// <summary>
        /// Int32.MaxValue means the length of the current handshake message has not been read yet.
        /// </summary>
        private int _handshakeMessageLength = Int32.MaxValue;
        /// <summary>
        /// -1 means no byte is pending; otherwise it holds the first byte of an alert whose second
        /// byte is in the next record.
        /// </summary>
        private int _pendingAlertByte = -1;
        /// <summary>
        /// Holds exactly one record copied out of _receiveBuffer and decrypted in place; the
        /// dispatch in ProcessIncoming reads from here.
        /// </summary>
        private readonly byte[] _recordBuffer = new byte[MaxBufferLength];
        private readonly byte[] _receiveBuffer = new byte[MaxBufferLength];
        /// <summary>
        /// Decrypted application data waiting for Receive; it is written and checked under
        /// _stateLock.
        /// </summary>
        private readonly BufferStream _applicationData = new BufferStream();
        /// <summary>
        /// One outgoing record is framed here and encrypted in place under _sendBufferLock.
        /// </summary>
        private readonly byte[] _sendRecordBuffer = new byte[MaxBufferLength];
		[SuppressMessage("Microsoft.Security", "CA2105:ArrayFieldsShouldNotBeReadOnly")]
        private byte[] _emptyFragmentBuffer = new byte[MaxBufferLength];
        /// <summary>
        /// Encrypted records build up here until Flush writes them all in one Send call.
        /// </summary>
        private MemoryStream _sendBuffer = new MemoryStream();
        /// <summary>
        /// In the shown methods _stateLock is taken inside the other three locks, as the innermost
        /// lock.
        /// </summary>
        private readonly object _stateLock = new object();
        private readonly object _sendBufferLock = new object();
        private readonly object _sendLock = new object();
        private readonly object _receiveLock = new object();

        /// <exception cref="TlsSslException" />
        private void ProcessChangeCipherSpec(byte[] buffer, int offset, int count)
        {
            // A ChangeCipherSpec is only accepted after the subclass has prepared a pending read
            // cipher.
            if (_pendingReadCipher == null)
            {
                throw new TlsSslException(AlertDescription.UnexpectedMessage, string.Format("Received unexpected {0}.", "ChangeCipherSpec"));
            }

            // The body must be exactly one byte with the value 1.
            if (count!=1 || buffer[offset]!=1)
            {
                throw new TlsSslException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "ChangeCipherSpec"));
            }

            // From here on, every record is decrypted with the new cipher; the pending slot is
            // cleared so a second ChangeCipherSpec fails the check above.
            _readCipher = _pendingReadCipher;
            _pendingReadCipher = null;

            _dispatcher.Raise(TlsSslEventType.ChangeCipherSpec, MessageDirection.Received, TraceCategory.Verbose, buffer, offset, count);
        }

        /// <exception cref="TlsSslException" />
        private void ProcessSsl2Message(byte[] buffer, int offset, int count)
        {
            // The whole converted SSL 2.0 record is passed on from offset 0, because it has no
            // 5-byte TLS header to skip.
            ProcessHandshakeMessage(buffer, offset, count);
        }

        /// <exception cref="TlsSslException" />
        private void ProcessHandshake(byte[] buffer, int offset, int count)
        {
            // Each handshake message has a 1-byte type and a 3-byte big-endian length, so its
            // total size is 4 + length. For example, the header bytes 02 00 00 46 give 4 + 70 =
            // 74. The loop waits until 74 bytes are buffered, passes the message on, consumes it,
            // resets the sentinel and checks for another message.
            _handshakeBuffer.Write(buffer, offset, count);
            while (_handshakeBuffer.Length >= 4)
            {
                if (_handshakeMessageLength == Int32.MaxValue)
                {
                    _handshakeMessageLength = 4 + _handshakeBuffer[1]*65536 + _handshakeBuffer[2]*256 + _handshakeBuffer[3];
                }

                if (_handshakeBuffer.Length < _handshakeMessageLength)
                {
                    break;
                }

                ProcessHandshakeMessage(_handshakeBuffer.GetBuffer(), 0, _handshakeMessageLength);
                _handshakeBuffer.Consume(_handshakeMessageLength);
                _handshakeMessageLength = Int32.MaxValue;
            }
        }

        /// <exception cref="TlsSslException" />
        private void ProcessAlertRecord(byte[] buffer, int offset, int count)
        {
            // An alert record with an empty body is rejected as a decode error.
            if (count == 0)
            {
                throw new TlsSslException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "Alert"));
            }

            // Pairs bytes into 2-byte alerts across record boundaries. With no pending byte and
            // count 3, one alert is processed, count drops to 1, and the last byte is saved. In
            // the next record, that byte is joined with the first new byte.
            for (; _pendingAlertByte != -1 || count > 1; count--)
            {
                if (_pendingAlertByte != -1)
                {
                    // Builds the alert from the byte carried over and the first byte of this
                    // record.
                    ProcessAlert(
                            new byte[2] { (byte)_pendingAlertByte, buffer[offset] },
                            0,
                            2
                           );

                    _pendingAlertByte = -1;
                    offset++;
                }
                else
                {
                    ProcessAlert(buffer, offset, 2);
                    offset += 2;
                    count--;
                }
            }

            // An odd byte left over is saved as the first half of the next alert.
            if (count == 1)
            {
                _pendingAlertByte = buffer[offset];
            }
        }

        /// <exception cref="TlsSslException" />
        private void ProcessApplicationData(byte[] buffer, int offset, int count)
        {
            // Under _stateLock, so Receive, Available and Connected see a consistent buffer.
            lock (_stateLock)
            {
                if (_readCipher == RecordCipher.Null)
                {
                    throw new TlsSslException(AlertDescription.UnexpectedMessage, "Received unencrypted application data.");
                }

                _applicationData.Write(buffer, offset, count);
            }
        }

        /// <exception cref="TlsSslException" />
        /// <exception cref="ObjectDisposedException" />
        private bool ReceiveData(int required, bool waitInfinitely)
        {
            // Returns at once if enough bytes are already buffered; it returns false without
            // reading if the connection is already closed.
            if (_receivedLength >= required)
            {
                return true;
            }
            if (_state == SecureSocketState.Closed)
            {
                return false;
            }

            // Polls in one-second steps (1,000,000 microseconds). The elapsed time uses unchecked
            // TickCount subtraction, so a TickCount wraparound still gives the correct difference.
            // The timeout is only checked after a poll that found no data.
            for (var start = Environment.TickCount;;)
            {
                if (!_socket.Poll(1000000, PollMode.Read))
                {
                    if (waitInfinitely)
                    {
                        continue;
                    }

                    var elapsed = unchecked(Environment.TickCount - start);
                    if (elapsed > _timeout)
                    {
                        throw new TlsSslException("The operation was not completed within the specified time limit.");
                    }

                    continue;
                }

                int received;

                try
                {
                    // Reads into the free space after the buffered bytes, so the total never goes
                    // past MaxBufferLength.
                    received = _socket.Receive(_receiveBuffer, _receivedLength, MaxBufferLength - _receivedLength, SocketFlags.None);
                }
                catch (SocketException)
                {
                    TraceMessage(TraceEventType.Error, "TLS socket error, {0} bytes of data were received.", _receivedLength);
                    throw;
                }

                // Zero bytes means the peer closed the connection: the socket is closed, Closed is
                // raised once, and the caller gets false.
                if (received == 0)
                {
                    TraceMessage(TraceEventType.Error, "TLS socket was closed, {0} bytes of data were received.", _receivedLength);
                    CloseSocket();
                    ReportClosed();
                    return false;
                }
                _receivedLength += received;
                // A read may return more than required; the extra bytes stay in the buffer for the
                // next record.
                if (_receivedLength >= required)
                {
                    break;
                }
            }

            return true;
        }

        /// <exception cref="TlsSslException" />
        private int ReceiveRecord()
        {
            // Reads the 5-byte header first. After the connection is secured it waits without a
            // time limit, since an idle connection is normal; before that, _timeout applies.
            if (!ReceiveData(5, _state == SecureSocketState.Secured))
            {
                // Connection was closed.
                return 0;
            }

            int length;

            // We got V2 SSLPlaintext header.
            if ((_receiveBuffer[0] < 16 || _receiveBuffer[0] >= 64) && _state == SecureSocketState.Negotiating)
            {
                // But that is probably not V2 ClientHello.
                var header = Encoding.ASCII.GetString(_receiveBuffer, 0, 4);
                if (header == "SSH-")
                {
                    var exception = new TlsSslException(AlertDescription.DecodeError);
                    exception.SetUnexpectedData(header);
                    throw exception;
                }

                // The length comes from the low six bits of byte 0 and from byte 1. For example,
                // 80 2E gives 46.
                length = ((_receiveBuffer[0] & 0x3F) << 8) + _receiveBuffer[1];

                byte messageType;

                // Rewrites the header in place so byte 0 is the message type and bytes 1 and 2 are
                // the version, as in a TLS header. Dropping 3 header bytes here, or 2 in the else
                // branch, leaves exactly the body, so length then equals the converted record's
                // size.
                if ((_receiveBuffer[0] & 0x80) == 0)
                {
                    messageType = _receiveBuffer[3];
                    _receiveBuffer[0] = messageType;
                    _receiveBuffer[1] = _receiveBuffer[4];

                    Array.Copy(_receiveBuffer, 5, _receiveBuffer, 2, _receivedLength - 5);
                    _receivedLength -= 3;
                }
                else
                {
                    messageType = _receiveBuffer[2];
                    _receiveBuffer[0] = messageType;
                    _receiveBuffer[1] = _receiveBuffer[3];
                    _receiveBuffer[2] = _receiveBuffer[4];

                    Array.Copy(_receiveBuffer, 5, _receiveBuffer, 3, _receivedLength - 5);
                    _receivedLength -= 2;
                }

                // Only message type 1 is accepted; ProcessIncoming sends byte 0 == 1 to
                // ProcessSsl2Message.
                if (messageType != 1)
                {
                    // Non-CH packets are not supported.
                    throw new TlsSslException("Received unsupported and deprecated SSL 2.0 message.");
                }
            }
            else
            {
                // TLS record: the body length from bytes 3 and 4, plus the 5-byte header. For
                // example, 16 03 01 00 2A gives 42 + 5 = 47.
                length = (_receiveBuffer[3] << 8) + _receiveBuffer[4] + 5;
            }

            // The bounds make sure the record fits in _recordBuffer, which has MaxBufferLength
            // bytes.
            if (length < 3 || length > MaxBufferLength)
            {
                // Record length does not fit into the record buffers.
                throw new TlsSslException(AlertDescription.DecodeError, "Invalid record length.");
            }

            // Accepts only version numbers from 0x0100 up to 0x03FF.
            var version = (_receiveBuffer[1] << 8) + _receiveBuffer[2];
            if (version < 0x0100 || version >= 0x0400)
            {
                // Record contains wrong TLS version number.
                var header = Encoding.ASCII.GetString(_receiveBuffer, 0, 4);
                var exception = new TlsSslException(AlertDescription.ProtocolVersion);
                exception.SetUnexpectedData(header);
                throw exception;
            }

            // Reads the rest of the record under the normal timeout; if the peer closes partway
            // through, that is an error.
            if (length > _receivedLength && !ReceiveData(length, false))
            {
                throw new TlsSslException("Secure connection was closed by the remote connection end.");
            }

            lock (_stateLock)
            {
                // A version different from the current one is only accepted during negotiation.
                // The connection then adopts it, so later outgoing headers carry the peer's
                // version.
                if (_protocolVersion != version)
                {
                    // 1. Only first packet may have higher version number.
                    if (_state != SecureSocketState.Negotiating)
                    {
                        throw new TlsSslException(AlertDescription.ProtocolVersion);
                    }

                    // 2. Versions below SSL 3.0 are answered with an SSL 2.0 error message.
                    if (version < Ssl30Version)
                    {
                        // A fixed five-byte reply is sent directly on the socket, with no framing
                        // or encryption, before the version is adopted.
                        var errorMessage = new byte[] { 128, 3, 0, 0, 1 };
                        _socket.Send(errorMessage, 0, errorMessage.Length, SocketFlags.None);
                    }

                    _protocolVersion = version;
                }
            }

            // Only one packet per request.
            Array.Copy(_receiveBuffer, 0, _recordBuffer, 0, length);
            // Exactly one record is copied and decrypted in place; the length Transform returns is
            // the one used for dispatch.
            var result = _readCipher.Transform(_recordBuffer, length);

            // Removes the raw record, using its length before decryption, and shifts any following
            // bytes to the front.
            _receivedLength -= length;
            Array.Copy(_receiveBuffer, length, _receiveBuffer, 0, _receivedLength);
            return result;
        }

        /// <summary>
        /// Called before each loop that calls ProcessIncoming again and again.
        /// </summary>
        internal void ResetActivity()
        {
            _lastActivity = Environment.TickCount;
        }

        /// <exception cref="TlsSslException" />
        internal void ProcessIncoming()
        {
            // Only one thread processes incoming data at a time; a second caller yields and
            // returns without reading, and its loop in Receive, Negotiate or Unprotect tries
            // again.
            lock (_stateLock)
            {
                if (_receiving)
                {
                    Thread.Sleep(0);
                    return;
                }
                
                _receiving = true;
            }

            try
            {
                if (_readCipher == null)
                {
                    return;
                }

                var length = ReceiveRecord();

                // The trace is written even when length is 0.
                TraceMessage(TraceEventType.Transfer, "<- packet", _recordBuffer, 0, length);

                if (length == 0)
                {
                    // Connection was closed.
                    return;
                }

                // Records with an empty body (5 bytes or fewer) are ignored. Byte 0 is the content
                // type, or 1 for a converted SSL 2.0 record.
                if (length > 5)
                {
                    switch (_recordBuffer[0])
                    {
                        case 1: // SSL 2.0 ClientHello
                            ProcessSsl2Message(_recordBuffer, 0, length);
                            break;

                        case 22: // Handshake
                            ProcessHandshake(_recordBuffer, 5, length-5);
                            break;

                        case 20: // ChangeCipherSpec
                            ProcessChangeCipherSpec(_recordBuffer, 5, length-5);
                            break;

                        case 21: // Alert
                            ProcessAlertRecord(_recordBuffer, 5, length-5);
                            break;

                        case 23: // ApplicationData
                            ProcessApplicationData(_recordBuffer, 5, length-5);
                            break;

                        // Unknown content types are only reported as an event; the record is
                        // dropped.
                        default:
                            _dispatcher.Raise(TlsSslEventType.UnknownMessageType, MessageDirection.Received, TraceCategory.Verbose, _recordBuffer, 5, length-5);
                            break;
                    }
                }
            }
            catch (SocketException socketException)
            {
                TraceMessage(TraceEventType.Error, "TLS socket was closed: {0}", socketException);

                // A NotSocket error is reported as the remote end closing the connection.
                if (socketException.ErrorCode == (int)SocketError.NotSocket)
                {
                    throw HandleError(new TlsSslException("Secure connection was closed by the remote connection end."));
                }

                throw HandleError(socketException);
            }
            catch (Exception exception)
            {
                TraceMessage(TraceEventType.Error, "Error while processing TLS packet: {0}", exception);

                throw HandleError(exception);
            }
            finally
            {
                // Clears the re-entry flag on every path, including exceptions, so later calls can
                // receive again.
                lock (_stateLock)
                {
                    _receiving = false;
                }
            }
        }

        /// <summary>
        /// Splits by recursion: for example, 40000 bytes go out as records of 16384, 16384 and
        /// 7232. Each record gets a header with the content type, version and 2-byte length, is
        /// encrypted in place and is queued in _sendBuffer; nothing reaches the socket until Flush.
        /// </summary>
        protected void SendRecord(TlsSslContentType contentType, byte[] buffer, int offset, int count)
        {
            for (; count > MaxFragmentLength; count -= MaxFragmentLength)
            {
                SendRecord(contentType, buffer, offset, MaxFragmentLength);
                offset += MaxFragmentLength;
            }

            lock (_sendBufferLock)
            {
                Array.Copy(buffer, offset, _sendRecordBuffer, 5, count);

                _sendRecordBuffer[0] = (byte) contentType;
                _sendRecordBuffer[1] = (byte) (_protocolVersion >> 8);
                _sendRecordBuffer[2] = (byte) (_protocolVersion & 0xFF);
                _sendRecordBuffer[3] = (byte) (count >> 8);
                _sendRecordBuffer[4] = (byte) (count & 0xFF);

                // The empty record is encrypted with the current write cipher and queued before
                // the real record.
                if (_insertEmptyFragments && contentType == TlsSslContentType.ApplicationData)
                {
                    _emptyFragmentBuffer[0] = 23;
                    _emptyFragmentBuffer[1] = _sendRecordBuffer[1];
                    _emptyFragmentBuffer[2] = _sendRecordBuffer[2];
                    _emptyFragmentBuffer[3] = 0;
                    _emptyFragmentBuffer[4] = 0;

                    TraceMessage(TraceEventType.Transfer, "-> packet", _emptyFragmentBuffer, 0, 5);

                    var changeCipherSpecPacket = _writeCipher.Transform(_emptyFragmentBuffer, 5);
                    _sendBuffer.Write(_emptyFragmentBuffer, 0, changeCipherSpecPacket);
                }

                TraceMessage(TraceEventType.Transfer, "-> packet", _sendRecordBuffer, 0, count + 5);
                
                // Transform encrypts in place and returns the new length, which can be larger than
                // the plaintext.
                count = _writeCipher.Transform(_sendRecordBuffer, count + 5);

                // The ChangeCipherSpec record itself has just been encrypted with the old cipher;
                // only the records after it use the pending one.
                if (contentType == TlsSslContentType.ChangeCipherSpec)
                {
                    _writeCipher = _pendingWriteCipher;
                    _pendingWriteCipher = null;
                }

                _sendBuffer.Write(_sendRecordBuffer, 0, count);
                lock (_stateLock)
                {
                    _sending = true;
                }
            }
        }

        /// <exception cref="TlsSslException" />
        internal void Flush()
        {
            // Writes everything queued in one Send. The buffer is emptied and _sending cleared
            // even if Send throws, so queued data is dropped on failure.
            lock (_sendBufferLock)
            {
                if (_sendBuffer.Length < 1)
                {
                    return;
                }

                try
                {
                    _socket.Send(_sendBuffer.GetBuffer(), 0, (int) _sendBuffer.Length, SocketFlags.None);
                }
                finally
                {
                    _sendBuffer.SetLength(0);
                    lock (_stateLock)
                    {
                        _sending = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only a Negotiating state moves to Secured. Clearing _negotiating ends the loop in
        /// Negotiate and releases any Send waiting on it.
        /// </summary>
        internal void CompleteNegotiation()
        {
            lock (_stateLock)
            {
                if (_state == SecureSocketState.Negotiating)
                {
                    _state = SecureSocketState.Secured;
                }

                _negotiating = false;
            }

            _dispatcher.Raise(TlsSslEventType.Secured, MessageDirection.None, TraceCategory.Info);
        }

        /// <summary>
        /// Description 0 is treated like a fatal alert: both close the connection. For a closing
        /// alert, Closed is raised before sending; after the flush, the state becomes Closed and
        /// the send direction is shut down. The TCP socket is closed unless leaveSocketOpen is set.
        /// </summary>
        protected void SendAlert(byte level, byte description, bool leaveSocketOpen)
        {
            var alert = new TlsSslAlert(level, description);
            var alertData = alert.ToArray();

            var isFatal = level == (byte)AlertLevel.Fatal;
            var closing = isFatal || description == 0;

            // During a silent unprotect, an alert that keeps the socket open is sent but does not
            // count as closing; otherwise, only the state changes.
            if (_silentUnprotect)
            {
                if (!leaveSocketOpen)
                {
                    _state = SecureSocketState.NotSecured;
                    return;
                }

                closing = false;
            }

            _dispatcher.Raise(TlsSslEventType.Alert, MessageDirection.Sent, TraceCategory.Info, alertData, 0, alertData.Length);

            if (closing)
            {
                ReportClosed();
            }

            try
            {
                SendRecord(alert.ContentType, alertData, 0, alertData.Length);
                Flush();

                if (closing)
                {
                    lock (_stateLock)
                    {
                        _state = SecureSocketState.Closed;
                        _socket.Shutdown(SocketShutdown.Send);
                    }

                    if (!leaveSocketOpen)
                    {
                        CloseSocket();
                    }
                }
            }
            catch (Exception exception)
            {
                // If sending fails, the socket is closed. Socket or disposed-object errors are not
                // thrown when the alert was closing; any other failure goes through HandleError.
                CloseSocket();
                if (exception is SocketException
                    || exception is ObjectDisposedException)
                {
                    if (closing)
                    {
                        return;
                    }
                }
                throw HandleError(exception);
            }
        }

        /// <exception cref="TlsSslException" />
        /// <exception cref="SocketException" />
		/// <exception cref="ObjectDisposedException" />
		/// <exception cref="InvalidOperationException" />
		/// <exception cref="ArgumentNullException" />
		/// <exception cref="ArgumentOutOfRangeException" />
        public void Send(byte[] buffer, int offset, int count)
        {
            // _sendLock makes whole Send calls run one at a time. The state is checked first, then
            // the method waits in 1 ms steps while a negotiation is running, queues the data and
            // flushes it.
            lock (_sendLock)
            {
                lock (_stateLock)
                {
                    if (_state == SecureSocketState.NotSecured)
                    {
                        throw new TlsSslException("Socket has not been secured yet.");
                    }

                    if (_state == SecureSocketState.Closed)
                    {
                        throw new InvalidOperationException("Socket was closed.");
                    }
                }

                while (_negotiating)
                {
                    Thread.Sleep(1);
                    lock (_stateLock)
                    {
                        if (!_negotiating)
                        {
                            break;
                        }
                    }
                }

                SendRecord(TlsSslContentType.ApplicationData, buffer, offset, count);

                try
                {
                    Flush();
                }
                catch (Exception exception)
                {
                    TraceMessage(TraceEventType.Error, "Error while sending TLS packet: {0}", exception);
                    throw HandleError(exception);
                }
            }
        }

        /// <exception cref="TlsSslException" />
        public int Receive(byte[] buffer, int offset, int count)
        {
            // Returns 0 once the connection is closed and no buffered data remains. Otherwise it
            // keeps calling ProcessIncoming until plaintext is available, then copies at most
            // count bytes. For example, with 100 bytes buffered and count 40, it returns 40 and 60
            // remain.
            lock (_receiveLock)
            {
                lock (_stateLock)
                {
                    if (_state == SecureSocketState.NotSecured)
                    {
                        throw new TlsSslException("Socket has not been secured yet.");
                    }

                    if (_applicationData.Length == 0 && _state == SecureSocketState.Closed)
                    {
                        return 0;
                    }
                }

                try
                {
                    for (;;)
                    {
                        lock (_stateLock)
                        {
                            if (_applicationData.Length > 0)
                            {
                                break;
                            }
                            if (_state == SecureSocketState.Closed)
                            {
                                return 0;
                            }
                        }

                        ResetActivity();
                        ProcessIncoming();
                    }
                    
                    var length = Math.Min(count, ((int)_applicationData.Length));

                    Array.Copy(_applicationData.GetBuffer(), 0, buffer, offset, length);
                    _applicationData.Consume(length);

                    return length;
                }
                finally
                {
                }
            }
        }

        /// <exception cref="TlsSslException" />
        public void Negotiate()
        {
            // Returns at once if a negotiation is already running.
            var received = 0;

            lock (_stateLock)
            {
                if (_negotiating)
                {
                    return;
                }

                _negotiating = true;
            }

            // Before the first negotiation, it reads any bytes that are ready within 10
            // microseconds into _receiveBuffer, where ReceiveRecord will find them.
            if (_state == SecureSocketState.NotSecured && _socket.Poll(10, PollMode.Read))
            {
                received = _socket.Receive(_receiveBuffer, _receivedLength, MaxBufferLength - _receivedLength, SocketFlags.None);
                _receivedLength += received;
            }

            StartNegotiation();

            ResetActivity();
            // Keeps processing records until CompleteNegotiation clears _negotiating. A close
            // during this loop is an error unless IgnoreCloseDuringNegotiation is set.
            while (_negotiating)
            {
                ProcessIncoming();

                if (_state == SecureSocketState.Closed)
                {
                    if ((Parameters.Options & TlsSslOptions.IgnoreCloseDuringNegotiation) != 0)
                    {
                        _negotiating = false;
                        break;
                    }
                   
                    TraceMessage(TraceEventType.Verbose, "TLS socket closed while negotiation was in progress.");
                    throw new TlsSslException("Secure connection was closed by the remote connection end.");
                }
            }
        }

        /// <summary>
        /// True while raw bytes are buffered that have not yet been turned into records.
        /// </summary>
        internal bool HasReceivedData
        {
            get { return _receivedLength > 0; }
        }

        /// <summary>
        /// The number of decrypted bytes that Receive can return without reading from the socket.
        /// </summary>
        public int Available
        {
            get { return (int) _applicationData.Length; }
        }

        /// <exception cref="TlsSslException" />
        public void Unprotect()
        {
            // Only works from Secured. With UnprotectWithoutCloseNotify, it just marks the state
            // Closed, provided no send or receive is running.
            lock (_stateLock)
            {
                if (_negotiating || _silentUnprotect)
                {
                    throw new TlsSslException(
                        "Silent unprotect is not possible at the moment, because sending or receiving is in progress."
                        );
                }

                if (_state != SecureSocketState.Secured)
                {
                    return;
                }

                _silentUnprotect = true;
            }

            if ((Parameters.Options & TlsSslOptions.UnprotectWithoutCloseNotify) != 0)
            {
                if (_receiving || _sending)
                {
                    throw new TlsSslException(
                        "Silent unprotect is not possible at the moment, because sending or receiving is in progress."
                        );
                }

                _state = SecureSocketState.Closed;
                return;
            }

            // Sends close_notify but keeps the socket open, because _silentUnprotect stops
            // SendAlert from treating it as closing. It then processes incoming records until the
            // state leaves Secured; ending in Closed is reported as an error, and any other state
            // is success.
            this.SendAlert((byte)AlertLevel.Warning, (byte)AlertDescription.CloseNotify, true);

            ResetActivity();
            while (_state == SecureSocketState.Secured)
            {
                ProcessIncoming();
            }

            if (_state == SecureSocketState.Closed)
            {
                throw new TlsSslException("Secure connection was closed by the remote connection end.");
            }
        }

        /// <summary>
        /// Raises the Closed event only the first time it is called.
        /// </summary>
        private void ReportClosed()
        {
            if (!_closedReported)
            {
                _closedReported = true;
                _dispatcher.Raise(TlsSslEventType.Closed, MessageDirection.None, TraceCategory.Info);
            }
        }

        /// <summary>
        /// Raises the exception text as an event. If the connection is not yet closed, it sets
        /// Closed and then either closes the TCP socket or tries a fatal alert, using the
        /// exception's alert description or InternalError. Callers throw the returned exception.
        /// </summary>
        private Exception HandleError(Exception exception)
        {
            var exceptionData = Encoding.UTF8.GetBytes(exception.ToString());
            _dispatcher.Raise(TlsSslEventType.UnexpectedException, MessageDirection.None, TraceCategory.Info, exceptionData, 0, exceptionData.Length);

            var tlsException = exception as TlsSslException;

            if (_state != SecureSocketState.Closed)
            {
                // The state is set before SendAlert, so if SendAlert fails and comes back into
                // HandleError, this branch is skipped and the recursion stops.
                _state = SecureSocketState.Closed;

                if (tlsException != null && tlsException.TerminateConnection)
                {
                    // Connection termination on TCP level was requested by error handler.
                    CloseSocket();
                }
                else
                {
                    var description = tlsException != null && tlsException.Alert != null
                                   ? tlsException.Alert.Description
                                   : (byte)AlertDescription.InternalError;

                    try
                    {
                        this.SendAlert((byte)AlertLevel.Fatal, description, true);
                    }
// ReSharper disable EmptyGeneralCatchClause
					catch
// ReSharper restore EmptyGeneralCatchClause
					{
                        //
                        // This exception would be confusing for the developer.
                        // He will receive exceptions later when closing or disposing the socket.
                        //
                    }
                }
            }

            // After the alert was sent.
            ReportClosed();

            // Any other exception is wrapped as a fatal InternalError with the original as the
            // inner exception.
            if (tlsException != null)
            {
                // Throw copy to keep stack trace unchanged.
                return new TlsSslException(tlsException);
            }

            return new TlsSslException(AlertLevel.Fatal, AlertDescription.InternalError, exception.Message, exception);
        }

        /// <summary>
        /// Marks the state closed and closes the socket, ignoring any error from Close.
        /// </summary>
        private void CloseSocket()
        {
            lock (_stateLock)
            {
                _state = SecureSocketState.Closed;

                try
                {
                    _socket.Close();
                }
// ReSharper disable EmptyGeneralCatchClause
				catch
// ReSharper restore EmptyGeneralCatchClause
				{
                }
            }
        }

        /// <exception cref="ArgumentNullException" />
		/// <exception cref="ArgumentOutOfRangeException" />
		public void Close()
        {
            // If already closed, it only makes sure the socket is closed. Otherwise it sets Closed
            // first, sends close_notify if the socket had been secured or was negotiating, ignores
            // send errors and always closes the socket.
            SecureSocketState previousState;

            lock (_stateLock)
            {
                if (_state == SecureSocketState.Closed)
                {
                    CloseSocket();
                    return;
                }
                previousState = _state;
                _state = SecureSocketState.Closed;
            }

            try
            {
                if (previousState != SecureSocketState.NotSecured)
                {
                    this.SendAlert((byte)AlertLevel.Warning, (byte)AlertDescription.CloseNotify, true);
                }
            }
// ReSharper disable EmptyGeneralCatchClause
			catch
// ReSharper restore EmptyGeneralCatchClause
			{
            }
            finally
            {
                CloseSocket();
            }
        }
    }
}
