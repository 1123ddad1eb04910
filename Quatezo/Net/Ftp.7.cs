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
		/// The session stays locked until <see cref="Quatezo_YTI(Quatezo_XV,FtpResponse,string,long,string,bool,bool)"/>
		/// or <see cref="Quatezo_GTI"/> ends the transfer.
		/// </summary>
		internal void Quatezo_OTI(bool download, bool listing, string command, FtpStreamBase stream, FileSystem otherFileSystem, string otherPath, long remoteOffset, long localOffset, TransferState state, string remotePath, Stream source, long length, Stream destination)
		{
			FileTransferType type = listing ? FileTransferType.ASCII : Quatezo_XQI;
			if (Quatezo_YQI != (int)type)
				Quatezo_JSI(type);
			Quatezo_MSI(listing ? FtpTransferMode.Stream : Quatezo_ZQI);
			if (Quatezo_JCH != SecurityMode.None)
				Quatezo_YSI(true);
			if ((Quatezo_E8E & Quatezo_U7E & FtpFeatures.PreTransferCommand) != 0)
				Quatezo_NSI(command);

			bool reused = stream.ReuseDataSocket(Quatezo_ARI, null, Quatezo_MRI);
			IAsyncResult listening = null;
			if (!reused)
			{
				if (mode == FtpMode.Active)
				{
					Quatezo_W0H(stream.BeginAcceptData(Quatezo_B6G.Quatezo_VSI));
					listening = stream.BeginListen();
				}
				else
				{
					stream.BeginConnectData(Quatezo_TSI());
				}
			}

			FtpResponse response;
			try
			{
				Quatezo_BTI(command, remoteOffset);
				Quatezo_DAF(command);
				response = Quatezo_EAF(1);
				if (listening != null)
					stream.EndListen(listening, false);
				listening = null;
				if (!reused && Quatezo_MRI == Quatezo_EV.B)
					stream.Quatezo_NBF(Quatezo_R3C.Clone(), Quatezo_R3C.ValidateCertificate, state, true);
			}
			catch
			{
				if (listening != null)
					stream.EndListen(listening, true);
				stream.Quatezo_FOC(Quatezo_GV.E);
				throw;
			}

			stream.AssignParamInternal(response);
			Quatezo_W7E = stream;
			Quatezo_W8E(!download, false, state, remotePath, download ? destination : source, otherFileSystem, otherPath, remoteOffset, localOffset, length, null);
		}

		/// <summary>
		/// Ends a transfer whose data connection closed: reads the final reply unless it came already, and unlocks
		/// the session. A reply other than 2xx is thrown.
		/// </summary>
		internal void Quatezo_YTI(FtpStreamBase stream, FtpResponse response, string remotePath, long transferred, string command, bool lost, bool download)
		{
			try
			{
				if (response == null || response.Group == 1)
					response = Quatezo_EAF(0);
				stream.AssignParamInternal(response);
				Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "{0} done: {1} bytes, {2}", command, transferred, response.Code);
				if (response.Group != 2)
					throw new FtpException(response);
			}
			finally
			{
				Quatezo_W7E = null;
				Quatezo_W8E(!download, false, TransferState.None, remotePath, null, null, null, 0, 0, 0, null);
				Quatezo_T8E();
			}
		}

		/// <summary>
		/// Ends a transfer whose data connection failed: reads the final reply if one comes, and unlocks the session.
		/// </summary>
		internal void Quatezo_YTI()
		{
			try
			{
				if (Quatezo_P1B == RemoteFileSystemState.ReceivingReply && Quatezo_B6G.Quatezo_FSI(Quatezo_T7E * 1000))
					Quatezo_EAF(0);
			}
			catch (FtpException ex)
			{
				Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "Transfer failed: {0}", ex.Message);
			}
			finally
			{
				Quatezo_W7E = null;
				Quatezo_T8E();
			}
		}

		/// <summary>
		/// Aborts a download that is still running (ABOR), closes its data connection, reads the replies to the
		/// transfer and to ABOR, and unlocks the session, which stays usable.
		/// </summary>
		internal void Quatezo_GTI(FtpStreamBase stream, long transferred)
		{
			try
			{
				Quatezo_CTI();
				stream.Quatezo_FOC(Quatezo_GV.D);
				Quatezo_EAF(0);
				// The transfer's own reply (426, or 226 when it had ended) comes first, then the reply to ABOR.
				if (Quatezo_B6G.Quatezo_FSI(Quatezo_T7E * 1000))
				{
					Quatezo_P1B = RemoteFileSystemState.ReceivingReply;
					Quatezo_EAF(0);
				}
				Quatezo_UQE(TraceEventType.Verbose, Quatezo_YQ.Info, "Transfer aborted after {0} bytes.", transferred);
			}
			finally
			{
				Quatezo_W7E = null;
				Quatezo_T8E();
			}
		}

		Stream OpenDownloadStream(string remotePath, long remoteOffset)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			Quatezo_R8E();
			try
			{
				Quatezo_C9E();
				Quatezo_WQD = new Quatezo_ZV(this, Quatezo_WQD, "RETR " + remotePath, remoteOffset, -1);
				Quatezo_OTI(true, false, "RETR " + remotePath, Quatezo_WQD, null, null, remoteOffset, 0, TransferState.Reading, remotePath, null, -1, null);
			}
			catch (Exception ex)
			{
				Quatezo_T8E();
				Quatezo_L9E(ex);
				throw;
			}
			Stream stream = new Quatezo_YU(Quatezo_WQD) { Quatezo_SOI = Quatezo_SQI };
			return Quatezo_ARI == FtpTransferMode.ZlibCompressed ? new Quatezo_AV(stream, false) : stream;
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
			Quatezo_R8E();
			try
			{
				Quatezo_C9E();
				Quatezo_WQD = new Quatezo_YV(this, Quatezo_WQD, "STOR " + remotePath, remoteOffset, -1, remotePath);
				Quatezo_OTI(false, false, "STOR " + remotePath, Quatezo_WQD, null, null, remoteOffset, 0, TransferState.Writing, remotePath, null, -1, null);
			}
			catch (Exception ex)
			{
				Quatezo_T8E();
				Quatezo_L9E(ex);
				throw;
			}
			return new Quatezo_YU(Quatezo_WQD) { Quatezo_UOI = Quatezo_RQI };
		}
	}
}
