using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Diagnostics;

using Quatezo.IO;
using Quatezo.Diagnostics;

namespace Quatezo.Net
{
    public partial class Ftp : FileSystem, IRemoteFileSystem
    {
        private Encoding Quatezo_DRC = Encoding.Default;
        internal global::Quatezo_RV Quatezo_HPC = global::Quatezo_RV.H;

        public Ftp()
        {
            Quatezo_O8E();
        }

        public Ftp(IContainer container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            Quatezo_O8E();
            container.Add(this);
        }

        private readonly object Quatezo_R2B = new object();
        /// <summary>
        /// These are default option values. Times are in milliseconds: a 60 s command timeout, a
        /// 600 s keep-alive interval and a 3000 ms abort timeout.
        /// </summary>
        private FtpFeatures Quatezo_U7E = (FtpFeatures)1535;
        private FtpProxy Quatezo_CRC = new FtpProxy();
        private int Quatezo_MSC = 60 * 1000;
        private bool Quatezo_MQI = true;
        private int Quatezo_LQI = 600 * 1000;
        private int Quatezo_NQI = 16384;
        internal global::Quatezo_KA Quatezo_OQI = global::Quatezo_KA.Quatezo_BRC;
        private int Quatezo_T7E = 3000;
        private IPAddress Quatezo_PQI = IPAddress.None;
        private byte[] Quatezo_BDH = new byte[0x10000];
        private bool Quatezo_TQI = true;
        private global::Quatezo_JI Quatezo_M8E = (global::Quatezo_JI)2;
        private bool Quatezo_P4I = true;
        private bool Quatezo_ETI = true;
        private bool Quatezo_KTI = true;

        private bool Quatezo_NUI = true;
        #region Diagnostics implementation

        internal void Quatezo_UQE(TraceEventType eventType, global::Quatezo_YQ category, String message, byte[] data, int offset, int count)
        {
            XTrace.WriteLine(null, this, eventType, UniqueId, message, category.ToString(), data, offset, count);
        }

        internal void Quatezo_UQE(TraceEventType eventType, global::Quatezo_YQ category, String format, params object[] args)
        {
            XTrace.WriteLine(null, this, eventType, category.ToString(), UniqueId, format, args);
        }

        #endregion

        internal global::Quatezo_JI Quatezo_JI { get { return Quatezo_M8E; } set { lock (this) { Quatezo_M8E = value; if (Quatezo_B6G != null) Quatezo_B6G.Quatezo_LBF(value, Quatezo_L8E); if (Quatezo_WQD != null) Quatezo_WQD.Quatezo_LBF(value, Quatezo_L8E); } } }

        internal event TlsDebugCertificatValidationHandler TlsDebug
        {
            add { lock (this) { Quatezo_L8E += value; if (Quatezo_B6G != null) Quatezo_B6G.Quatezo_LBF(Quatezo_M8E, Quatezo_L8E); if (Quatezo_WQD != null) Quatezo_WQD.Quatezo_LBF(Quatezo_M8E, Quatezo_L8E); } }
            remove { lock (this) { Quatezo_L8E -= value; if (Quatezo_B6G != null) Quatezo_B6G.Quatezo_LBF(Quatezo_M8E, Quatezo_L8E); if (Quatezo_WQD != null) Quatezo_WQD.Quatezo_LBF(Quatezo_M8E, Quatezo_L8E); } }
        }

        internal virtual void Quatezo_O7G(FtpTraceStreamEventArgs e)
        {
            TlsDebugCertificatValidationHandler h = Quatezo_L8E;
            if (h != null)
                h(this, e);
        }

        private bool Quatezo_TRI()
        {
            return !Quatezo_X7E;
        }


        /// <summary>
        /// This spins with a 1 ms sleep until the operation lock is free. It gives up with
        /// ObjectDisposedException if the object is disposed while waiting. Nested use is skipped
        /// when this flag is set.
        /// </summary>
        private void Quatezo_R8E()
        {
            if (Quatezo_VQI)
                return;
            while (true)
            {
                bool creationFlag = false;
                try
                {
                    Monitor.Enter(Quatezo_R2B, ref creationFlag);
                    if (Quatezo_P1B == RemoteFileSystemState.Disposed)
                        throw new ObjectDisposedException(Quatezo_RS, "Ftp object was disposed.");
                    if (Quatezo_TRI())
                    {
                        Quatezo_X7E = true;
                        break;
                    }
                }
                finally
                {
                    if (creationFlag)
                        Monitor.Exit(Quatezo_R2B);
                }
                Thread.Sleep(1);
            }
        }

        private void Quatezo_T8E()
        {
            if (Quatezo_VQI)
                return;
            var creationFlag = false;
            try
            {
                Monitor.Enter(Quatezo_R2B, ref creationFlag);
                // Releasing a lock that isn't held is an error only while connected. After a
                // disconnect or dispose, the flags have already been cleared by the reset.
                if (!Quatezo_X7E && (Quatezo_P1B != RemoteFileSystemState.Disconnected && Quatezo_P1B != RemoteFileSystemState.Disposed))
                {
                    Quatezo_UQE(TraceEventType.Error, global::Quatezo_YQ.Info, "Ftp object is not locked.");
                    throw new InvalidOperationException("Ftp object is not locked.");
                }
                Quatezo_X7E = false;
                Quatezo_Y7E = false;
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(Quatezo_R2B);
            }
        }


        private void Quatezo_W8E(bool thisIsSource, bool raiseProgress, TransferState state, string path, Stream stream, FileSystem otherFileSystem, string otherPath, long thisSize, long otherSize, long totalSize, Stream otherStream)
        {
            if (Quatezo_V7E != state)
            {
                var creationFlag = false;
                try
                {
                    Monitor.Enter(Quatezo_R2B, ref creationFlag);
                    Quatezo_V7E = state;
                }
                finally
                {
                    if (creationFlag)
                        Monitor.Exit(Quatezo_R2B);
                }
                if (raiseProgress)
                {
                    FileSystemProgressEventArgs e;
                    if (thisIsSource)
                        e = new FileSystemProgressEventArgs(AsyncStateObject, state, 0, 0, this, path, null, otherFileSystem, otherPath, null, stream, thisSize, otherSize, totalSize, otherStream, false);
                    else
                        e = new FileSystemProgressEventArgs(AsyncStateObject, state, 0, 0, otherFileSystem, otherPath, null, this, path, null, stream, otherSize, thisSize, totalSize, otherStream, false);
                    OnProgress(e);
                }
            }
        }

        /// <summary>
        /// This enforces the connection state machine. Disposed is final. From Disconnected, the
        /// only allowed moves are to Connecting or Disposed. A command may only be sent from Ready
        /// or Authenticating, which means the previous reply must have been read.
        /// </summary>
        private void Quatezo_Z8E(RemoteFileSystemState newState)
        {
            if (Quatezo_P1B == newState)
                return;
            RemoteFileSystemState oldState = Quatezo_P1B;
            switch (oldState)
            {
                case RemoteFileSystemState.Disposed:
                    throw new ObjectDisposedException(Quatezo_RS);
                case RemoteFileSystemState.Disconnected:
                    switch (newState)
                    {
                        case RemoteFileSystemState.Connecting:
                        case RemoteFileSystemState.Disposed:
                            Quatezo_P1B = newState;
                            OnStateChanged(new RemoteFileSystemStateChangedEventArgs(oldState, newState));
                            return;
                        default:
                            throw new InvalidOperationException("Not connected to the server.");
                    }
            }
            switch (newState)
            {
                case RemoteFileSystemState.Connecting:
                    throw new InvalidOperationException("Already connected to the server.");
                case RemoteFileSystemState.Sending:
                    switch (oldState)
                    {
                        case RemoteFileSystemState.Ready:
                        case RemoteFileSystemState.Authenticating:
                            break;
                        default:
                            throw new InvalidOperationException("Cannot send command to the server because the response for previous one was not received.");
                    }
                    break;
            }
            Quatezo_P1B = newState;
            OnStateChanged(new RemoteFileSystemStateChangedEventArgs(oldState, newState));
        }

        private void Quatezo_C9E()
        {
            if (!Quatezo_A8E)
                throw new InvalidOperationException("Not connected to the server.");
        }

        private void Quatezo_O8E()
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                throw new NotSupportedException("This version of Ultimate FTP does not support .NET Compact Framework. Please use the CF version instead.");
            else
            {
                UniqueId = Interlocked.Increment(ref Quatezo_SOC);
                Quatezo_DQD();
            }
        }

        /// <summary>
        /// The state is switched to Disposed under the lock before teardown, so any operation still
        /// running fails with ObjectDisposedException instead of using a half-closed session.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            RemoteFileSystemState oldState;
            bool creationFlag = false;
            try
            {
                Monitor.Enter(Quatezo_R2B, ref creationFlag);
                if (Quatezo_P1B != RemoteFileSystemState.Disposed)
                {
                    oldState = Quatezo_P1B;
                    Quatezo_P1B = RemoteFileSystemState.Disposed;
                    OnStateChanged(new RemoteFileSystemStateChangedEventArgs(oldState, RemoteFileSystemState.Disposed));
                }
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(Quatezo_R2B);
            }
            if (disposing)
                Quatezo_FOC(global::Quatezo_GV.A);
            else
                Quatezo_DQD();
            base.Dispose(disposing);

        }

        private void Quatezo_FOC(global::Quatezo_GV reason)
        {
            var session = Quatezo_B6G;
            if (session != null)
                session.Quatezo_H9E();
            var socksSession = Quatezo_WQD;
            if (null != socksSession)
                socksSession.Quatezo_FOC(reason);
            Quatezo_W8E(false, false, TransferState.None, null, null, null, null, -1, 0, 0, null);
            // After Dispose, the state must not move to Disconnected, because Disposed has to
            // remain final.
            if (Quatezo_P1B != RemoteFileSystemState.Disposed)
            {
                Quatezo_Z8E(RemoteFileSystemState.Disconnected);
                Quatezo_DQD();
            }
        }

        private void Quatezo_DQD()
        {
            var creationFlag = false;
            try
            {
                Monitor.Enter(Quatezo_R2B, ref creationFlag);
                Quatezo_B6G = null;
                Quatezo_W7E = null;
                Quatezo_X7E = false;
                Quatezo_Y7E = false;
                Quatezo_Z7E = 0;
                Quatezo_A8E = false;
                Quatezo_B8E = false;
                Quatezo_YQC = null;
                Quatezo_R3C = null;
                Quatezo_WQI = false;
                Quatezo_E8E = FtpFeatures.None;
                Quatezo_XQI = FileTransferType.Binary;
                Quatezo_YQI = -1;
                Quatezo_ZQI = FtpTransferMode.Stream;
                Quatezo_ARI = FtpTransferMode.Stream;
                Quatezo_BRI = null;
                Quatezo_CRI = null;
                Quatezo_DRI = null;
                Quatezo_ERI = 0;
                Quatezo_FRI = 0;
                Quatezo_GRI = FtpServerType.GenericFtp;
                Quatezo_HRI = 0;
                Quatezo_IRI = global::Quatezo_FV.C;
                Quatezo_JRI = global::Quatezo_FV.C;
                Quatezo_ORI = global::Quatezo_FV.C;
                Quatezo_KRI = true;
                Quatezo_QOC = null;
                Quatezo_ZQC = 0;
                Quatezo_TLC = null;
                Quatezo_K8E = false;
                Quatezo_MRI = global::Quatezo_EV.C;
                Quatezo_P2D = null;
                Quatezo_LRI = global::Quatezo_HV.C;
                Quatezo_ITE = null;
                Quatezo_JCH = SecurityMode.None;
                Quatezo_COE = null;
                Quatezo_BOE = null;
                Quatezo_NRI = null;
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(Quatezo_R2B);
            }
        }

        internal int Quatezo_TRE()
        {
            // While an abort is pending, the timestamp is frozen so that the abort timeout is
            // measured from the abort request and not from later activity.
            if (!Quatezo_Y7E)
                Quatezo_Z7E = Environment.TickCount;
            return Quatezo_Z7E;
        }

        internal void Quatezo_I9E()
        {
            int i;
            bool creationFlag = false;
            try
            {
                Monitor.Enter(Quatezo_R2B, ref creationFlag);
                // The Environment.TickCount difference stays correct across the int wraparound,
                // because the subtraction wraps as well.
                i = Environment.TickCount - Quatezo_Z7E;
                // The command timeout is checked while no transfer is running, or always when this
                // flag bit is set. A value of 0 or less disables it.
                if ((object)Quatezo_W7E == null || ((Quatezo_HPC & global::Quatezo_RV.H) != 0))
                {
                    if (Quatezo_MSC > 0 && i > Quatezo_MSC)
                    {
                        Quatezo_UQE(TraceEventType.Information, global::Quatezo_YQ.Info, "Timing out.");
                        throw new FtpException("Timeout exceeded.", FtpExceptionStatus.Timeout);
                    }
                }
                // Once an abort has been requested, the shorter abort timeout (3000 ms by default)
                // is measured from the tick recorded when the abort started.
                if (Quatezo_Y7E)
                {
                    if (Quatezo_T7E > 0 && i > Quatezo_T7E)
                    {
                        Quatezo_UQE(TraceEventType.Information, global::Quatezo_YQ.Info, "Timing out because of an abort method.");
                        throw new FileOperationException("Abort timeout exceeded.", FileOperationExceptionStatus.AbortTimeout);
                    }
                }
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(Quatezo_R2B);
            }
        }

        internal override Exception WrapException(Exception exception) { return Quatezo_L9E(exception); }

        internal Exception Quatezo_L9E(Exception exception)
        {
            if (Quatezo_VQI)
                return exception;
            // At low trace levels only the message is logged. Higher levels log the full exception
            // with its stack trace.
            if ((int)XTrace.Level <= 8)
                Quatezo_UQE(TraceEventType.Error, global::Quatezo_YQ.Info, exception.Message);
            else
                Quatezo_UQE(TraceEventType.Error, global::Quatezo_YQ.Info, exception.ToString());
            // An unrelated exception caught after a concurrent Dispose is replaced, so the caller
            // learns that the object was disposed during the operation.
            if (Quatezo_P1B == RemoteFileSystemState.Disposed && (exception as ObjectDisposedException) == null)
                throw new FtpException("Ftp object was disposed while an operation was in progress.", exception, FtpExceptionStatus.OperationFailed);
            
            return exception;
        }



        internal override void Quatezo_KDI()
        {
            var creationFlag = false;
            try
            {
                Monitor.Enter(Quatezo_R2B, ref creationFlag);
                if (Quatezo_X7E && !Quatezo_Y7E)
                {
                    // The timestamp is taken before the abort flag is set, because once the flag
                    // is set, this method stops updating it.
                    Quatezo_TRE();
                    Quatezo_Y7E = true;
                }
            }
            finally
            {
                if (creationFlag)
                    Monitor.Exit(Quatezo_R2B);
            }
        }

        private static string Quatezo_ZRI(string command, Encoding encoding, ICryptoTransform transform)
        {
            // Only the argument after the first space is transformed; the verb stays readable. A
            // command with no argument is sent as it is.
            int i = command.IndexOf(' ');
            if (i < 0)
                return command;
            string s = command.Substring(i + 1);
            if (s.Length == 0)
                return command;
            int j = transform.OutputBlockSize;
            byte[] buffer = encoding.GetBytes(s);
            // The argument is zero-padded up to a whole number of blocks. For example, with 8-byte
            // blocks a 13-byte argument becomes 16 bytes. The transform is done in place, and
            // trailing '=' is stripped from the Base64 text.
            if (buffer.Length % j != 0)
            {
                byte[] buffer2 = new byte[j * (buffer.Length / j + 1)];
                buffer.CopyTo(buffer2, 0);
                buffer = buffer2;
            }
            transform.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
            return command.Substring(0, i + 1) + Convert.ToBase64String(buffer).TrimEnd('=');
        }

        private void Quatezo_DAF(string command) { Quatezo_DAF(command, null); }

        private void Quatezo_DAF(string command, string logText)
        {
            if (Quatezo_P1B == RemoteFileSystemState.Disposed)
                throw new ObjectDisposedException(Quatezo_RS);
            try
            {
                Quatezo_Z8E(RemoteFileSystemState.Sending);
                Quatezo_TRE();
                string msg;
                if (Quatezo_BOE != null)
                    msg = Quatezo_ZRI(command, Quatezo_TWF(), Quatezo_BOE);
                else
                    msg = command;
                byte[] data = Quatezo_TWF().GetBytes(msg + "\r\n");
                Quatezo_B6G.Quatezo_WKC(data);
                if (logText != null)
                    Quatezo_VAF(logText);
                else
                    Quatezo_VAF(command);
                Quatezo_Z8E(RemoteFileSystemState.ReceivingReply);
            }
            catch (FtpException fex)
            {
                // Only a closed connection tears down the session here. Other FTP errors leave the
                // control connection usable.
                if (fex.Status == FtpExceptionStatus.ConnectionClosed)
                    Quatezo_FOC(global::Quatezo_GV.B);
                throw;
            }
            catch (SocketException sex)
            {
                Quatezo_FOC(global::Quatezo_GV.C);
                throw new FtpException(sex, FtpExceptionStatus.SendFailure);
            }
        }

        private bool Quatezo_BSI(FtpResponse response)
        {
            // NOOP replies are consumed only while keep-alive NOOPs are outstanding (the counter
            // is above zero). Each match decrements the counter, so a real reply with the same
            // code is not swallowed once all NOOPs are accounted for.
            if (Quatezo_FRI > 0 && Quatezo_CSI &&
                (
                    ((response.Code >= 211 && response.Code <= 213) || (response.Code == 200 && (
                        response.Description.StartsWith("OK", StringComparison.Ordinal)
                        || response.Description.StartsWith("NOOP", StringComparison.Ordinal)
                        || response.Description.StartsWith("Command NOOP succeed", StringComparison.Ordinal)
                        || response.Description.StartsWith("No-operation ", StringComparison.Ordinal)
                        || response.Description.StartsWith("No operation ", StringComparison.Ordinal)
                        || response.Description.StartsWith("Ok. Parameter was ", StringComparison.Ordinal)
                        || response.Description.StartsWith("Command okay", StringComparison.Ordinal)))) ||
                    (response.Code == 451 && response.Description.StartsWith("Another command is currently pending", StringComparison.Ordinal))
                )
            )
            {
                Quatezo_UQE(TraceEventType.Verbose, global::Quatezo_YQ.Info, "NOOP response detected.");
                Quatezo_FRI--;
                return true;
            }
            return false;
        }

        internal FtpResponse Quatezo_DSI(bool noWait)
        {
            switch (Quatezo_P1B)
            {
                case RemoteFileSystemState.Disposed:
                    throw new ObjectDisposedException(Quatezo_RS);
                case RemoteFileSystemState.Ready:
                case RemoteFileSystemState.ReceivingReply:
                    int now, elapsed;
                    if (Quatezo_CSI)
                    {
                        now = Environment.TickCount;
                        elapsed = (now - Quatezo_ERI);
                        // If the connection has sat idle longer than the keep-alive interval (600
                        // s by default), a NOOP is sent and counted, so its reply can later be
                        // recognised and dropped.
                        if (elapsed > Quatezo_LQI)
                        {
                            Quatezo_VAF("NOOP");
                            Quatezo_B6G.Quatezo_RFF();
                            Quatezo_ERI = now;
                            Quatezo_FRI++;
                        }
                    }
                    int wait;
                    if (noWait)
                        wait = 0;
                    else
                        wait = 1;
                    if (!Quatezo_B6G.Quatezo_FSI(wait))
                        return null;
                    FtpResponse response;
                    try
                    {
                        response = Quatezo_B6G.Quatezo_OLG();
                    }
                    catch (FtpException fex)
                    {
                        if (fex.Status == FtpExceptionStatus.ConnectionClosed)
                            Quatezo_FOC(global::Quatezo_GV.B);
                        throw;
                    }
                    catch (SocketException sex)
                    {
                        Quatezo_FOC(global::Quatezo_GV.C);
                        throw new FtpException(sex, FtpExceptionStatus.SocketError);
                    }
                    // A keep-alive reply is reported as "no response", just like the case where
                    // nothing was available to read.
                    if (response != null && Quatezo_BSI(response))
                        response = null;
                    if (response != null)
                    {
                        switch (response.Group)
                        {
                            case 2:
                            case 4:
                            case 5:
                                Quatezo_Z8E(RemoteFileSystemState.Ready);
                                break;
                        }
                    }
                    return response;
            }
            throw new InvalidOperationException("No response from the server is expected.");
        }

        internal bool Quatezo_GSI(ref string line)
        {
            if (Quatezo_COE == null)
                return false;
            // A line needs a three-digit code, a separator and at least one character of payload
            // before it is treated as encoded.
            if (line.Length < 5)
                return false;
            if (line[3] != '-' && line[3] != ' ')
                return false;
            // Passive-mode replies are parsed as plain text and never decoded.
            if (line.IndexOf(" Entering Passive Mode", StringComparison.Ordinal) == 3)
                return false;
            // This reverses the outbound encoding. Stripped '=' padding is restored to a multiple
            // of 4 characters (for example, 10 characters become 12), and the trailing NUL padding
            // is trimmed after decoding.
            string s = line.Substring(4);
            s = s.PadRight((s.Length + 3) / 4 * 4, '=');
            byte[] buffer = Convert.FromBase64String(s);
            Quatezo_COE.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
            s = Quatezo_TWF().GetString(buffer, 0, buffer.Length);
            line = line.Substring(0, 4) + s.TrimEnd('\0');
            return true;
        }

        internal FtpResponse Quatezo_EAF(int expectedGroup, bool skipNoop)
        {
            if (Quatezo_P1B != RemoteFileSystemState.ReceivingReply)
                if (Quatezo_P1B == RemoteFileSystemState.Disposed)
                    throw new ObjectDisposedException(Quatezo_RS);
                else
                    throw new InvalidOperationException("No response from the server is expected.");
            try
            {
                Quatezo_TRE();
                FtpResponse response;
                while (true)
                {
                    response = Quatezo_B6G.Quatezo_OLG();
                    if (response != null)
                    {
                        if (skipNoop && Quatezo_BSI(response))
                        {
                            Quatezo_TRE();
                            continue;
                        }
                        // Group 1 replies are preliminary, so the state stays ReceivingReply and
                        // the loop keeps waiting for the final reply. Group 3 leaves the session
                        // in Authenticating, which still allows the next command to be sent.
                        if (response.Group != 1)
                            if (response.Group == 3)
                                Quatezo_Z8E(RemoteFileSystemState.Authenticating);
                            else
                                Quatezo_Z8E(RemoteFileSystemState.Ready);
                        // Passing expectedGroup 0 accepts any final reply. Otherwise, a reply from
                        // a different group, including a preliminary one, is thrown as an
                        // FtpException.
                        if (response.Group != expectedGroup && expectedGroup != 0)
                            throw new FtpException(response);
                        else
                            break;
                    }
                    // Each empty read checks the command timeout and the abort timeout, so this
                    // loop cannot spin forever on a silent server.
                    Quatezo_I9E();
                }
                return response;
            }
            catch (FtpException fex)
            {
                if (fex.Status == FtpExceptionStatus.ConnectionClosed)
                    Quatezo_FOC(global::Quatezo_GV.B);
                throw;
            }
            catch (SocketException sex)
            {
                Quatezo_FOC(global::Quatezo_GV.C);
                throw new FtpException(sex, FtpExceptionStatus.SocketError);
            }
        }

        internal FtpResponse Quatezo_EAF(int expectedGroup)
        {
            return Quatezo_EAF(expectedGroup, false);
        }

        private void Quatezo_JSI(FileTransferType transferType)
        {
            char c;
            switch (transferType)
            {
                case FileTransferType.Binary:
                    c = 'I';
                    break;
                case FileTransferType.ASCII:
                    c = 'A';
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(transferType), transferType, "Argument is out of range of valid values.");
            }
            Quatezo_DAF("TYPE " + c);
            Quatezo_EAF(2);
            Quatezo_YQI = (int)transferType;
        }

        private void Quatezo_MSI(FtpTransferMode transferMode)
        {
            switch (transferMode)
            {
                case FtpTransferMode.ZlibCompressed:
                    // Mode Z is used only if the server advertised it and the feature mask allows
                    // it. Block mode is used only on MsFtp7. Anything else falls back to Stream.
                    if ((Quatezo_E8E & Quatezo_U7E & FtpFeatures.ModeZ) == FtpFeatures.None)
                        transferMode = FtpTransferMode.Stream;
                    break;
                case FtpTransferMode.Block:
                    if (Quatezo_GRI != FtpServerType.MsFtp7)
                        transferMode = FtpTransferMode.Stream;
                    break;
            }
            if (Quatezo_ARI == transferMode)
                return;
            char c;
            switch (transferMode)
            {
                case FtpTransferMode.Stream:
                    c = 'S';
                    break;
                case FtpTransferMode.ZlibCompressed:
                    c = 'Z';
                    break;
                case FtpTransferMode.Block:
                    c = 'B';
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(transferMode), transferMode, "Argument is out of range of valid values.");
            }
            Quatezo_DAF("MODE " + c);
            var response = Quatezo_EAF(0);
            // The cached mode is updated only on a 2xx reply, so a refused MODE is simply retried
            // with the next transfer.
            if (response.Group == 2)
                Quatezo_ARI = transferMode;
        }

        private void Quatezo_NSI(string command)
        {
            // After a 5xx reply PRET is disabled for the rest of the session, but the current call
            // still throws.
            if (Quatezo_KRI)
            {
                Quatezo_DAF("PRET " + command);
                var response = Quatezo_EAF(0);
                if (response.Group == 2)
                    return;
                if (response.Group == 5)
                    Quatezo_KRI = false;
                throw new FtpException(response);
            }
        }

        private void Quatezo_W0H(EndPoint endPoint)
        {
            var eP = endPoint as IPEndPoint;
            if (eP == null)
                throw new FtpException("Unable to transfer data because the FTP control channel is running over a non-TCP socket.", FtpExceptionStatus.OperationFailed);
            // A configured address overrides the local address sent in the data port command. Only
            // the port of the local endpoint is kept.
            if (Quatezo_PQI != IPAddress.None)
                eP = new IPEndPoint(Quatezo_PQI, eP.Port);
            var cmd = global::Quatezo_SV.Quatezo_QSI(eP);
            Quatezo_DAF(cmd);
            Quatezo_EAF(2);
        }

        private static bool Quatezo_RSI(IPAddress address)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
                return false;
            byte[] bytes = address.GetAddressBytes();
            if (bytes.Length != 4)
                return false;
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes, 0, bytes.Length);
            uint addr = BitConverter.ToUInt32(bytes, 0);
            if ((addr & 0xff000000) == 0x0a000000)
                return true;
            if ((addr & 0xfff00000) == 0xac100000)
                return true;
            if ((addr & 0xffff0000) == 0xc0a80000)
                return true;
            if ((addr & 0xffff0000) == 0xc0a80000)
                return true;
            if ((addr & 0xff000000) == 0x7f000000)
                return true;
            return false;
        }

        private EndPoint Quatezo_TSI()
        {
            string method = "PASV";
            var serverEndPoint = Quatezo_B6G.Quatezo_VSI.Quatezo_LOC as IPEndPoint;
            if (serverEndPoint != null)
            {
                // Any address family other than IPv4 uses EPSV, since a PASV reply can only carry
                // an IPv4 address.
                if (serverEndPoint.Address.AddressFamily != AddressFamily.InterNetwork)
                    method = "EPSV";
            }
            Quatezo_DAF(method);
            var response = Quatezo_EAF(2);
            // For this server type a second 2xx reply may follow the passive reply. If one arrives
            // within the wait, the state is forced back to ReceivingReply so that it can be read
            // and discarded.
            if (Quatezo_GRI == FtpServerType.EdiPubnet && Quatezo_B6G.Quatezo_FSI(500000))
            {
                Quatezo_P1B = RemoteFileSystemState.ReceivingReply;
                Quatezo_EAF(2);
            }
            var rEP = global::Quatezo_SV.Quatezo_WSI(serverEndPoint, method, response.RawResponse);
            // The received passive address is returned unchanged for non-IPv4 control connections
            // and whenever a proxy is in use, because then the control peer address is not the
            // data host.
            if (serverEndPoint == null || (serverEndPoint.AddressFamily != AddressFamily.InterNetwork) || (Quatezo_BRI.ProxyType != FtpProxyType.None))
                return rEP;
            var useServerAddress = Quatezo_XSI;
            // A reply naming a private or loopback address from a server reached at a public
            // address usually comes from a server behind NAT. In that case the control
            // connection's address is used with the received port.
            if (!useServerAddress && (Quatezo_HPC & global::Quatezo_RV.L) == 0)
                useServerAddress = !Quatezo_RSI(serverEndPoint.Address) && Quatezo_RSI(rEP.Address);
            if (useServerAddress)
            {
                Quatezo_UQE(TraceEventType.Information, 0, "Using server address {0} instead of received address {1}.", serverEndPoint.Address, rEP.Address);
                return new IPEndPoint(serverEndPoint.Address, rEP.Port);
            }
            return rEP;
        }



        private void Quatezo_YSI(bool protect)
        {
            var level = (global::Quatezo_EV)(protect ? 1 : 0);
            if (level != Quatezo_MRI)
            {
                // A failed PBSZ is tolerated for these server or security modes. With explicit
                // security a failed PROT is tolerated too, and the level is still recorded as
                // changed.
                Quatezo_DAF("PBSZ 0");
                var response = Quatezo_EAF(0);
                if (Quatezo_LRI != global::Quatezo_HV.B && Quatezo_JCH != SecurityMode.Explicit && response.Group != 2)
                    throw new FtpException(response);
                if (protect)
                    Quatezo_DAF("PROT P");
                else
                    Quatezo_DAF("PROT C");
                response = Quatezo_EAF(0);
                if (Quatezo_JCH != SecurityMode.Explicit && response.Group != 2)
                    throw new FtpException(response);
                Quatezo_MRI = level;
            }
        }

        private void Quatezo_BTI(string command, long offset)
        {
            // APPE appends at the end of the file, so no restart offset is sent for it.
            if (command.StartsWith("APPE", StringComparison.Ordinal))
                return;
            if (offset < 0)
                offset = 0;
            // A zero offset is sent only when a non-zero offset is still pending, so that it can
            // be cleared on the server. A 3xx reply is required.
            if (Quatezo_PRI == offset && offset == 0)
                return;
            Quatezo_DAF("REST " + offset);
            Quatezo_EAF(3);
            Quatezo_PRI = offset;
        }

        private void Quatezo_CTI()
        {
            // The abort is sent in the special form only when that option is on, a proxy is in use
            // and the server is not FileZilla.
            bool flag = true;
            if (!Quatezo_ETI)
                flag = false;
            else if (this.Quatezo_BRI.ProxyType == FtpProxyType.None)
                flag = false;
            else if (Quatezo_GRI == FtpServerType.FileZilla)
                flag = false;
            Quatezo_B6G.Quatezo_FTI(flag);
            Quatezo_VAF("ABOR");
        }

    }
}
