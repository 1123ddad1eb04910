using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Quatezo.IO;

namespace Quatezo.Net
{
	/// <summary>
	/// The data connection: opened for a transfer command (passive or active, TLS when PROT P), finished when its
	/// stream closes, aborted when the stream closes early.
	/// </summary>
	public partial class Ftp
	{
		/// <summary>
		/// Opens the data connection of a transfer and sends its command; returns once the server has answered 1xx.
		/// The session stays locked until <see cref="FinishTransfer(FtpStreamBase,FtpResponse,string,long,string,bool,bool)"/>
		/// or <see cref="AbortTransfer"/> ends the transfer.
		/// </summary>
		internal void StartTransfer(bool download, bool listing, string command, FtpStreamBase stream, FileSystem otherFileSystem, string otherPath, long remoteOffset, long localOffset, TransferState state, string remotePath, Stream source, long length, Stream destination)
		{
			FileTransferType type = listing ? FileTransferType.ASCII : fileTransferType;
			if (sentTransferType != (int)type)
				SetTransferType(type);
			SetTransferMode(listing ? FtpTransferMode.Stream : configuredTransferMode);
			if (sessionSecurityMode != SecurityMode.None)
				SetDataProtection(true);
			if ((serverFeatures & enabledFeatures & FtpFeatures.PreTransferCommand) != 0)
				SendPreTransferCommand(command);

			bool reused = stream.ReuseDataSocket(sentTransferMode, null, dataProtectionLevel);
			IAsyncResult listening = null;
			if (!reused)
			{
				if (mode == FtpMode.Active)
				{
					SendPortCommand(stream.BeginAcceptData(controlClient.CoreSocket));
					listening = stream.BeginListen();
				}
				else
				{
					stream.BeginConnectData(EnterPassiveMode());
				}
			}

			FtpResponse response;
			try
			{
				SendRestartOffset(command, remoteOffset);
				WriteCommand(command);
				response = ReadResponse(1);
				if (listening != null)
					stream.EndListen(listening, false);
				listening = null;
				if (!reused && dataProtectionLevel == DataProtectionLevel.Private)
					stream.SecureDataConnection(tlsParameters.Clone(), tlsParameters.ValidateCertificate, state, true);
			}
			catch
			{
				if (listening != null)
					stream.EndListen(listening, true);
				stream.ForceClose(ForceCloseReason.LocalIntervention);
				throw;
			}

			stream.AssignParamInternal(response);
			runningTransfer = stream;
			SetTransferState(!download, false, state, remotePath, download ? destination : source, otherFileSystem, otherPath, remoteOffset, localOffset, length, null);
		}

		/// <summary>
		/// Ends a transfer whose data connection closed: reads the final reply unless it came already, and unlocks
		/// the session. A reply other than 2xx is thrown.
		/// </summary>
		internal void FinishTransfer(FtpStreamBase stream, FtpResponse response, string remotePath, long transferred, string command, bool lost, bool download)
		{
			try
			{
				if (response == null || response.Group == 1)
					response = ReadResponse(0);
				stream.AssignParamInternal(response);
				ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "{0} done: {1} bytes, {2}", command, transferred, response.Code);
				if (response.Group != 2)
					throw new FtpException(response);
			}
			finally
			{
				runningTransfer = null;
				SetTransferState(!download, false, TransferState.None, remotePath, null, null, null, 0, 0, 0, null);
				ReleaseLock();
			}
		}

		/// <summary>
		/// Ends a transfer whose data connection failed: reads the final reply if one comes, and unlocks the session.
		/// </summary>
		internal void FinishTransfer()
		{
			try
			{
				if (sessionState == RemoteFileSystemState.ReceivingReply && controlClient.PollRead(abortTimeout * 1000))
					ReadResponse(0);
			}
			catch (FtpException ex)
			{
				ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "Transfer failed: {0}", ex.Message);
			}
			finally
			{
				runningTransfer = null;
				ReleaseLock();
			}
		}

		/// <summary>
		/// Aborts a download that is still running (ABOR), closes its data connection, reads the replies to the
		/// transfer and to ABOR, and unlocks the session, which stays usable.
		/// </summary>
		internal void AbortTransfer(FtpStreamBase stream, long transferred)
		{
			try
			{
				SendAbort();
				stream.ForceClose(ForceCloseReason.UnableToAbort);
				ReadResponse(0);
				// The transfer's own reply (426, or 226 when it had ended) comes first, then the reply to ABOR.
				if (controlClient.PollRead(abortTimeout * 1000))
				{
					sessionState = RemoteFileSystemState.ReceivingReply;
					ReadResponse(0);
				}
				ReportDebugInformation(TraceEventType.Verbose, FtpTraceType.Info, "Transfer aborted after {0} bytes.", transferred);
			}
			finally
			{
				runningTransfer = null;
				ReleaseLock();
			}
		}

		Stream OpenDownloadStream(string remotePath, long remoteOffset)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			AcquireLock();
			try
			{
				EnsureConnected();
				dataStream = new FtpDownloadStream(this, dataStream, "RETR " + remotePath, remoteOffset, -1);
				StartTransfer(true, false, "RETR " + remotePath, dataStream, null, null, remoteOffset, 0, TransferState.Reading, remotePath, null, -1, null);
			}
			catch (Exception ex)
			{
				ReleaseLock();
				HandleException(ex);
				throw;
			}
			Stream stream = new ThrottledStream(dataStream) { MaxDownloadSpeed = maxDownloadSpeed };
			return sentTransferMode == FtpTransferMode.ZlibCompressed ? new ZlibInputStream(stream, false) : stream;
		}

		/// <summary>
		/// Returns a stream that reads a remote file from the given position; the session is busy until the stream
		/// is closed.
		/// </summary>
		public Stream GetDownloadStream(string remotePath, SeekOrigin origin, long offset)
		{
			if (origin == SeekOrigin.Current)
				throw new ArgumentException("Seek origin can be Begin or End.", "origin");
			if (origin == SeekOrigin.End)
				offset = GetFileLength(remotePath) - offset;
			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
			return OpenDownloadStream(remotePath, offset);
		}

		/// <summary>
		/// Returns a stream that writes a remote file (STOR); the session is busy until the stream is closed, which
		/// ends the upload.
		/// </summary>
		public Stream GetUploadStream(string remotePath)
		{
			return GetUploadStream(remotePath, 0);
		}

		/// <summary>
		/// Returns a stream that writes a remote file from the given position (REST + STOR).
		/// </summary>
		public Stream GetUploadStream(string remotePath, long remoteOffset)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			if (remoteOffset < 0)
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			AcquireLock();
			try
			{
				EnsureConnected();
				dataStream = new FtpUploadStream(this, dataStream, "STOR " + remotePath, remoteOffset, -1, remotePath);
				StartTransfer(false, false, "STOR " + remotePath, dataStream, null, null, remoteOffset, 0, TransferState.Writing, remotePath, null, -1, null);
			}
			catch (Exception ex)
			{
				ReleaseLock();
				HandleException(ex);
				throw;
			}
			return new ThrottledStream(dataStream) { MaxUploadSpeed = maxUploadSpeed };
		}
	}
}
