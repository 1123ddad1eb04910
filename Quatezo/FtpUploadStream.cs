using System;
using System.Diagnostics;
using System.Threading;
using System.Net.Sockets;
using Quatezo.IO;
using Quatezo.Net;
using System.Net.Security;

/// <summary>
/// Upload side of a data connection. It sends the payload in stream or block mode and polls the
/// control channel so an early server reply ends the upload.
/// </summary>
class Quatezo_YV : FtpStreamBase
{
    bool delayClose;
    bool closed;
    int lastResponseCheck;

    public Quatezo_YV(Quatezo.Net.Ftp ftp, FtpStreamBase parent, string filePath, long position, long length, string command)
        : base(ftp, parent, filePath, position, length, command) {
    }

    public override bool CanWrite {
        get {
            return true;
        }
    }
    
    /// <summary>
    /// Called when the transfer changes state. On abort, it records whether Close must pause before
    /// shutting the socket, then applies a per-server-type step.
    /// </summary>
    public override void Quatezo_NBF(Quatezo_SJ source, RemoteCertificateValidationCallback message, TransferState state, bool delay) {

        base.Quatezo_NBF(source, message, state, delay);

        if (state == TransferState.Aborted) {
            
            delayClose = delay;

            switch (Quatezo_DXI.ServerType) {
                case FtpServerType.GlobalScape:
                    // Sends a zero-length write on the data channel for this server type when the
                    // transfer is aborted.
                    Quatezo_PPF.Quatezo_XNC(new byte[0]);
                    break;

                case FtpServerType.Nofeel:
                    // For this server type, waits half a second after an abort before going on.
                    System.Threading.Thread.Sleep(500);
                    break;
            }
        }
    }

    void SendData(byte[] buffer, int offset, int count) {

        // A null socket means the connection was already torn down, so the stream counts as
        // disposed.
        if (Quatezo_KSC == null)
            throw new ObjectDisposedException("FtpStream");

        try {

            if (Quatezo_PPF != null) {
                
                Quatezo_PPF.Quatezo_XNC(buffer, offset, count, SocketFlags.None);

                // Data arriving on the upload channel is unexpected, so readable bytes abort the
                // upload.
                if (Quatezo_KSC.Quatezo_HNC(1, Quatezo_W.Read) && Quatezo_PPF.Quatezo_VOC > 0)
                    throw new FtpException("Incoming data detected during upload.", FtpExceptionStatus.SocketError);
            }
            else
                Quatezo_KSC.Quatezo_XNC(buffer, offset, count, SocketFlags.None);

            // The byte total grows only after a send succeeds, so a failed send is not counted.
            Quatezo_K6G += count;
            Quatezo_DXI.Quatezo_TRE();

        } catch (SocketException ex) {
            
            // 10054 is connection reset and 10053 is connection aborted. Either one ends the
            // transfer quietly and reports it as finished instead of throwing.
            if (ex.ErrorCode == 10054 || ex.ErrorCode == 10053) {
                
                Quatezo_DXI.Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "Data connection closed: {0}", ex);

                Quatezo_KSC.Quatezo_QKC();
                Quatezo_KSC = null;
                
                closed = true;
                // The last two flags differ from the normal close report in Close.
                Quatezo_DXI.Quatezo_YTI(this, Quatezo_AKC, Quatezo_ZJC, Quatezo_K6G + Quatezo_S2I, Quatezo_T2I, true, false);
            }
            else {
                
                // Any other socket error closes the socket before it is rethrown, so a later call
                // fails as disposed.
                Quatezo_KSC.Quatezo_QKC();
                Quatezo_KSC = null;
                
                throw;
            }
        }
    }

    /// <summary>
    /// Polls the control channel for a reply at most once every 5000 ms.
    /// </summary>
    void CheckServerResponse() {

        int now = Environment.TickCount;
        int elapsed = now - lastResponseCheck;

        // A negative elapsed value covers Environment.TickCount wrapping past int.MaxValue, so the
        // check still runs after the wrap.
        if (elapsed < 0 || elapsed > 5000) {
            
            lastResponseCheck = now;

            FtpResponse response = Quatezo_DXI.Quatezo_DSI(true);

            // Any reply during an upload ends it. A 2xx reply means the server claimed success
            // before all data was sent.
            if (response != null) {
                
                Quatezo_FOC(Quatezo_GV.J);

                if (response.Group == 2)
                    throw new FtpException(FtpMessages.PrematureSuccessResponse, FtpExceptionStatus.OperationFailed);
                
                throw new FtpException(response);
            }
        }
    }

    public override void Write(byte[] buffer, int offset, int count) {

        if (buffer == null)
            throw new ArgumentNullException("buffer");
        
        if (offset < 0)
            throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");

        if (count < 0)
            throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");

        if (buffer.Length - offset < count)
            throw new ArgumentException(FtpMessages.InvalidOffset, "offset");
        
        try {

            // Block mode frames each chunk with a 3-byte header. Quatezo_I1C must hold Quatezo_V2I
            // + 3 bytes.
            if (Quatezo_U2I == FtpTransferMode.Block) {
                
                while (count > 0) {

                    // The byte count field is 16 bits, so a block carries at most 65535 bytes.
                    int blockSize = Math.Min(count, Quatezo_V2I);

                    Quatezo_I1C[0] = 0;                     // descriptor code
                    // Big-endian length. For example, 1000 bytes gives 0x03 then 0xE8.
                    Quatezo_I1C[1] = (byte)(blockSize >> 8 & 255);    // byte count high
                    Quatezo_I1C[2] = (byte)(blockSize & 255);      // byte count low

                    Array.Copy(buffer, offset, Quatezo_I1C, 3, blockSize);

                    SendData(Quatezo_I1C, 0, blockSize + 3);
                    Quatezo_DXI.Quatezo_UQE(TraceEventType.Transfer, Quatezo_YQ.Info, "Sent {0} bytes of data.", blockSize + 3);

                    count -= blockSize;
                    offset += blockSize;

                    // Polling after each block lets a server error stop a large write early.
                    CheckServerResponse();
                }
            }
            else {
                
                SendData(buffer, offset, count);
                Quatezo_DXI.Quatezo_UQE(TraceEventType.Transfer, Quatezo_YQ.Info, "Sent {0} bytes of data.", count);

                CheckServerResponse();
            }

        } catch (Exception ex) {

            Quatezo_DXI.Quatezo_UQE(TraceEventType.Error, Quatezo_YQ.Info, "Error while writing data: {0}", ex);
            throw;
        }
    }

    public override void Close() {

        // Close can run more than once, and only the first call does anything.
        if (closed)
            return;

        Quatezo_DXI.Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "Closing uploading data connection.");
        
        try {

            try {

                if (Quatezo_U2I == FtpTransferMode.Block) {

                    // Descriptor 64 marks end of file. An empty EOF block ends the data without
                    // closing the socket.
                    Quatezo_I1C[0] = 64;
                    Quatezo_I1C[1] = 0;
                    Quatezo_I1C[2] = 0;

                    SendData(Quatezo_I1C, 0, 3);

                    Quatezo_OWE = Environment.TickCount;
                    closed = true;
                    // This early return still passes through the finally block, so closed is set
                    // and the transfer is reported.
                    return;
                }

                try {

                    if (Quatezo_PPF == null) {

                        if (Quatezo_PPF != null && Quatezo_DXI.ServerType == FtpServerType.GlobalScape)
                            Quatezo_PPF.Quatezo_XNC(new byte[0]);

                        if (delayClose)
                            Thread.Sleep(500);
                    }

                    // Shutting down the send side signals end of data in stream mode before the
                    // socket is closed.
                    if (Quatezo_PPF == null && Quatezo_KSC != null)
                        Quatezo_KSC.Quatezo_FOC(SocketShutdown.Send);

                } catch (Exception ex) {
                    
                    // A failed shutdown is only logged, so the socket is still closed below.
                    Quatezo_DXI.Quatezo_UQE(TraceEventType.Transfer, Quatezo_YQ.Info, "Error while closing data connection: {0}", ex);
                }

                if (Quatezo_PPF != null) {
                    
                    Quatezo_PPF.Quatezo_QKC();
                    Quatezo_PPF = null;
                    Quatezo_KSC = null;
                }
                else if (Quatezo_KSC != null) {
                    
                    Quatezo_KSC.Quatezo_QKC();
                    Quatezo_KSC = null;
                }
                
                // This runs only when the data connection was actually released.
                Quatezo_HWD = true;

            } finally {
                
                closed = true;
                Quatezo_DXI.Quatezo_YTI(this, Quatezo_AKC, Quatezo_ZJC, Quatezo_K6G + Quatezo_S2I, Quatezo_T2I, false, false);
            }

            Quatezo_DXI.Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "Data connection closed.");

        } catch (Exception ex) {

            Quatezo_DXI.Quatezo_UQE(TraceEventType.Error, Quatezo_YQ.Info, "Error while closing data connection: {0}", ex);
            throw;
        }
    }
}
