using System;
using System.Diagnostics;
using System.Net.Sockets;
using Quatezo.IO;
using Quatezo.Net;

/// <summary>
/// Download side of a data connection. It reads block headers or raw data, polls the control
/// channel, and on Close either aborts or finishes the transfer.
/// </summary>
class Quatezo_ZV : FtpStreamBase
{
    bool endOfData;
    bool closed;
    bool failed;
    int blockRemaining;
    int lastResponseCheck;

    public Quatezo_ZV(Quatezo.Net.Ftp ftp, FtpStreamBase parent, string filePath, long position, long length)
        : base(ftp, parent, filePath, position, length, null) {
    }

    public override bool CanRead {
        get {
            return true;
        }
    }

    /// <summary>
    /// A reply is fine only while the last one was preliminary (1xx) and the new one is 1xx or 2xx.
    /// Anything else throws.
    /// </summary>
    void CheckServerResponse() {

	    FtpResponse response = Quatezo_DXI.Quatezo_DSI(true);

        if (response != null) {

            // Once a final reply has arrived, any further reply is an error.
            if (Quatezo_AKC.Group != 1) {
                
                Quatezo_AKC = response;
                Quatezo_FOC(Quatezo_GV.K);
                throw new FtpException(Quatezo_AKC);
            }

            Quatezo_AKC = response;
	        
            if (Quatezo_AKC.Group != 1 && Quatezo_AKC.Group != 2) {
                
                Quatezo_FOC(Quatezo_GV.M);
                throw new FtpException(Quatezo_AKC);
            }
	    }
    }

    internal int ReadCore(byte[] buffer, int offset, int count) {

        try {
			
	        if (Quatezo_KSC == null)
		        throw new ObjectDisposedException("FtpStream");
            
            if (endOfData)
                return 0;

            Quatezo_Y socket = Quatezo_KSC;

	        if (Quatezo_PPF != null)
		        socket = Quatezo_PPF;

            // Check if there is a new response from the server yet
            int now = Quatezo_DXI.Quatezo_TRE();

            int elapsed = now - lastResponseCheck;

            // A negative elapsed value handles the tick counter wrapping. The throttle is 5000 ms,
            // the same as for upload.
            if (elapsed < 0 || elapsed > 5000) {
                
                lastResponseCheck = now;
                CheckServerResponse();
            }
			
            while (true) {

                // Waits in slices for readable data, polling the control channel between slices,
                // so a server error is not missed while the data channel is idle.
                if (socket.Quatezo_HNC(1000000, Quatezo_W.Read))
                    break;

                CheckServerResponse();
                Quatezo_DXI.Quatezo_I9E();
            }
			
	        if (Quatezo_U2I == FtpTransferMode.Block) {
		        
                // A new 3-byte header is read only once the previous block's payload is used up.
                if (blockRemaining == 0) {

                    byte[] header = new byte[3];
                    int remaining = header.Length;
				
		            // Get descriptor code and byte count
		            do {
			            int received;

                        if (Quatezo_PPF != null)
			                received = Quatezo_PPF.Quatezo_COC(header, header.Length - remaining, remaining, SocketFlags.None);
		                else
                            received = Quatezo_KSC.Quatezo_COC(header, header.Length - remaining, remaining, SocketFlags.None);

		                // Zero bytes means the peer closed the connection partway through a
		                // header.
		                if (received == 0)
                            throw new FtpException(FtpMessages.UnsupportedBlockDescriptor, FtpExceptionStatus.InvalidResponse);

			            remaining -= received;

		            } while (remaining > 0);

		            int descriptor = header[0];
                    // Big-endian 16-bit length. For example, 0x01 then 0x00 gives 256.
                    blockRemaining = header[1] * 256 + header[2];
			
		            switch (descriptor) {
				
			            case 0: // Normal
				            break;

			            case 64: // EOF
				            endOfData = true;
				            Quatezo_OWE = Environment.TickCount;
				            return 0;
						
			            default:
				            throw new FtpException(FtpMessages.UnsupportedBlockDescriptor, FtpExceptionStatus.InvalidResponse);
		            }
                }

                // Never reads past the current block, or the next header would be taken as
                // payload.
                count = Math.Min(blockRemaining, count);
            }

            // Get the payload
	        if (Quatezo_PPF != null)
                count = Quatezo_PPF.Quatezo_COC(buffer, offset, count, SocketFlags.None);
	        else
                count = Quatezo_KSC.Quatezo_COC(buffer, offset, count, SocketFlags.None);

            if (count > 0)
                Quatezo_DXI.Quatezo_UQE(TraceEventType.Transfer, Quatezo_YQ.Info, "Received {0} bytes of data.", count);
			
	        if (Quatezo_U2I == FtpTransferMode.Block)
                blockRemaining -= count;
            
	        Quatezo_K6G += count;
            
	        // In stream mode, a zero-byte read is the only end-of-data signal.
	        if (count == 0) {
                Quatezo_DXI.Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "{0} bytes transferred.", Quatezo_K6G);
                endOfData = true;
            }
			
	        return count;
               
		} catch {
	
	        // Abort data connection
	        if (Quatezo_KSC != null) {

                // Marks the failure so Close reports it instead of sending an abort.
                failed = true;
                Quatezo_KSC.Quatezo_QKC();
            }

	        throw;
        }
    }

    public override int Read(byte[] buffer, int offset, int count) {

        if (buffer == null)
	        throw new ArgumentNullException("buffer");
        if (offset < 0)
	        throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
        if (count < 0)
	        throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
        if (buffer.Length - offset < count)
	        throw new ArgumentException(FtpMessages.InvalidOffset);
        // A zero count returns before ReadCore, so an empty request is not taken as end of data.
        if (count == 0)
            return 0;

		try {

            return ReadCore(buffer, offset, count);

		} catch (Exception ex) {

            Quatezo_DXI.Quatezo_UQE(TraceEventType.Error, Quatezo_YQ.Info, "Error while reading data: {0}", ex);
			throw;
		}
    }

    public override void Close() {

        if (closed)
            return;
        
        try {

            // Data is still pending and the server reply is still preliminary. The transfer must
            // be aborted or reported as failed instead of closed normally.
            if (endOfData != true && Quatezo_AKC.Group == 1) {

                if (failed != true) {

                    Quatezo_DXI.Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "Aborting downloading data connection.");

                    Quatezo_DXI.Quatezo_GTI(this, Quatezo_K6G);
                }
                else {

                    Quatezo_DXI.Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "Data connection failed.");
                    Quatezo_DXI.Quatezo_YTI();
                }

                // The mode falls back to stream after an unfinished block transfer.
                Quatezo_U2I = FtpTransferMode.Stream;
                Quatezo_KSC = null;

                closed = true;
                return;
            }

            try {

                if (Quatezo_U2I == FtpTransferMode.Block) {

                    // The end-of-file block was received, so the socket is kept. The finally block
                    // still reports the transfer.
                    if (endOfData) {
                        closed = true;
                        return;
                    }
                    
                    Quatezo_U2I = FtpTransferMode.Stream;
                }

                try {

                    // A failed shutdown is only logged, and the socket is still closed below.
                    if (Quatezo_PPF == null && Quatezo_KSC != null)
                        Quatezo_KSC.Quatezo_FOC(SocketShutdown.Both);

                } catch (Exception ex) {
                    
                    Quatezo_DXI.Quatezo_UQE(TraceEventType.Transfer, Quatezo_YQ.Info, "Error while closing data connection: {0}", ex);
                }
                
                if (Quatezo_PPF != null) {
                    
                    Quatezo_PPF.Quatezo_QKC();
                    Quatezo_PPF = null;
                    Quatezo_KSC = null;
                    
                    Quatezo_HWD = true;
                }
                else if (Quatezo_KSC != null) {
                    
                    Quatezo_KSC.Quatezo_QKC();
                    Quatezo_KSC = null;
                    
                    Quatezo_HWD = true;
                }

            } finally {

	            closed = true;
                // The byte count passed here is 0, while upload passes its total.
                Quatezo_DXI.Quatezo_YTI(this, Quatezo_AKC, Quatezo_ZJC, 0L, Quatezo_T2I, false, true);
            }

        } catch (Exception ex) {

            Quatezo_DXI.Quatezo_UQE(TraceEventType.Error, Quatezo_YQ.Info, "Error while closing data connection: {0}", ex);
            throw;
        }
    }
}
