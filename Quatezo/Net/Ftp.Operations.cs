using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;

using Quatezo.Net;
using Quatezo.IO;

namespace Quatezo.Net
{
	public partial class Ftp : FileSystem, IRemoteFileSystem
	{
		/// <inheritdoc/>
		public override IFileInfoCollection ListDirectory(string arguments, SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			string command;
			FtpFileInfoCollector response;

			try
			{
				EnsureConnected();
				// The working directory is only queried when no arguments are given and no cached
				// value exists. That cached value becomes the base path for the listing result.
				if (string.IsNullOrEmpty(arguments) && cachedWorkingDirectory == null)
				{
					cachedWorkingDirectory = FtpProtocolHelper.ParseWorkingDirectory(SendSimpleCommand("PWD").RawResponse);
				}

				FtpListingCommand listingCommand;

				// The listing command is chosen from the intersection of two feature sets, so MLSD
				// is sent only when both of them carry the Mlsd flag. Otherwise the code falls
				// back to LIST.
				if ((serverFeatures & enabledFeatures & FtpFeatures.Mlsd) != 0)
				{
					command = "MLSD";
					// The MLSD argument is passed through RemoveListOptions before use. It is then also
					// handed on as the listing path below.
					arguments = RemoveListOptions(arguments);
					listingCommand = FtpListingCommand.MachineProcessingList;
				}
				else
				{
					command = "LIST";
					if (showHiddenFiles)
					{
						command += " -la";
					}

					listingCommand = FtpListingCommand.List;
				}

				if (!string.IsNullOrEmpty(arguments))
				{
					command += " " + arguments;
				}

				// The result object is built before the command is sent, so that it can receive
				// the data. When arguments is null, the cached working directory is used as the
				// listing path.
				response = new FtpFileInfoCollector(this, searchCondition, alwaysIncludeDirectories, arguments ?? cachedWorkingDirectory, listItemReceived, listingCommand);
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}

			// This call runs outside the try block, so any failure here skips HandleException. Only
			// failures during setup go through that handler.
			DownloadStream(command, true, null, 0, null, null, response, 0, false, false);

			return response.GetItems();
		}

		/// <summary>
		/// Downloads a file from the server.
		/// </summary>
		/// <param name="remotePath">Path of a file relative to a current working directory.</param>
		/// <param name="outputStream">Stream to write file content to.</param>
		/// <param name="remoteOffset">Offset of a remote file to start the download from.</param>
		/// <returns>Number of bytes downloaded or -1 if the file has already been downloaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Is thrown if a value is out of range of valid values.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public long DownloadFile(string remotePath, Stream outputStream, long remoteOffset)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			if (outputStream == null)
			{
				throw new ArgumentNullException("outputStream");
			}

			if (remoteOffset < 0)
			{
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}

			try
			{
				EnsureConnected();
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}

			return DownloadStream("RETR " + remotePath, false, remotePath, -1, null, null, outputStream, remoteOffset, true, false);
		}

		/// <summary>
		/// Downloads a file from the server.
		/// </summary>
		/// <param name="remotePath">Path of a file relative to a current working directory.</param>
		/// <param name="localPath">Path to a local file to save the content to.</param>
		/// <param name="remoteOffset">Offset of a remote file to start the download from.</param>
		/// <param name="localOffset">Offset of a local file to start the download to.</param>
		/// <returns>Number of bytes downloaded or -1 if the file has already been downloaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Is thrown if a value is out of range of valid values.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">Local path is not a file path or you do not have permission to access it.</exception>
		public long DownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}
			
			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			if (localPath == null)
			{
				throw new ArgumentNullException("localPath");
			}

			if (localPath.IndexOfAny(FileSystemPath.s_invalidPathChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "localPath");
			}

			if (localPath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "localPath");
			}

			if (remoteOffset < 0)
			{
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}

			if (localOffset < 0)
			{
				throw new ArgumentOutOfRangeException("localOffset", localOffset, "Argument is out of range of valid values.");
			}

			// The progress handler may set Skip, or rewrite both paths, before any local file is
			// opened. The rewritten paths are the ones used for the transfer.
			FileSystemProgressEventArgs progressEventArgs = new FileSystemProgressEventArgs(AsyncStateObject, TransferState.Option, 0, 0, this, remotePath, null, Quatezo.IO.DiskFileSystem.Default, localPath, null, null, remoteOffset, localOffset, -1, null, false);

			OnProgress(progressEventArgs);

			if (progressEventArgs.Skip)
			{
				// A skipped file returns -1, matching the documented value for a file that has
				// already been downloaded.
				return -1;
			}

			localPath = progressEventArgs.DestinationPath;
			remotePath = progressEventArgs.SourcePath;

			FileStream localStream = null;
			long transferredBytes;

			try
			{
				try
				{
					EnsureConnected();

					try
					{
						// An offset of zero truncates or creates the local file. Any other offset
						// requires the file to exist, because FileMode.Open throws if it does not.
						if (localOffset == 0)
						{
							localStream = System.IO.File.Open(localPath, FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
						}
						else // Append.
						{
							localStream = System.IO.File.Open(localPath, FileMode.Open, System.IO.FileAccess.Write, System.IO.FileShare.Read);

							localStream.Seek(localOffset, SeekOrigin.Current);
						}
					}
					catch (UnauthorizedAccessException exception)
					{
						// Only UnauthorizedAccessException is wrapped as an FtpException. Other
						// I/O errors propagate unchanged through the outer handler.
						throw new FtpException("Local path is not a file path or you do not have permission to access it.", exception, FtpExceptionStatus.OperationFailed);
					}
				}
				catch (Exception exception)
				{
					HandleException(exception);
					throw;
				}

				transferredBytes = DownloadStream("RETR " + remotePath, false, remotePath, -1, Quatezo.IO.DiskFileSystem.Default, localPath, localStream, remoteOffset, false, false);
			}
			finally
			{
				// The local stream is closed whether the transfer succeeds or fails. The
				// completion event is raised only after a successful transfer.
				if (localStream != null)
				{
					localStream.Close();
				}
			}

			// The final remote position is remoteOffset plus the bytes transferred. For example,
			// an offset of 1000 with 500 bytes transferred reports 1500.
			progressEventArgs = new FileSystemProgressEventArgs(AsyncStateObject, TransferState.FileTransferred, transferredBytes, 0, this, remotePath, null, Quatezo.IO.DiskFileSystem.Default, localPath, null, null, remoteOffset, localOffset, remoteOffset + transferredBytes, null, false);

			OnProgress(progressEventArgs);

			return transferredBytes;
		}

		/// <summary>
		/// Downloads a file from the server.
		/// </summary>
		/// <param name="remotePath">Path of a file relative to a current working directory.</param>
		/// <param name="outputStream">Stream to write file content to.</param>
		/// <returns>Number of bytes downloaded or -1 if the file has already been downloaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public long DownloadFile(string remotePath, Stream outputStream)
		{
			return DownloadFile(remotePath, outputStream, 0);
		}

		/// <summary>
		/// Downloads a file from the remote server.
		/// </summary>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <param name="localPath">Path to a local file to save the content to.</param>
		/// <returns>Number of bytes downloaded or -1 if the file has already been downloaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">Local path is not a file path or you do not have permission to access it.</exception>
		public long DownloadFile(string remotePath, string localPath)
		{
			return DownloadFile(remotePath, localPath, 0, 0);
		}

		/// <inheritdoc/>
		public override void CreateDirectory(string remotePath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			AcquireLock();

			try
			{
				try
				{
					EnsureConnected();

					MakeDirectory(TrimTrailingSeparator(remotePath));
				}
				catch (Exception exception)
				{
					HandleException(exception);
					throw;
				}
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// Logs on to a server.
		/// </summary>
		/// <param name="parameters">User name, password and account name to use for authentication.</param>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Parameter list must contain user name, password and account name</exception>
		/// <exception cref="FtpException">Server did not accept the username or password supplied.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public void Authenticate(params object[] parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			// Exactly three entries are required. Any entry that is not a string, or null, makes
			// the cast fail, and the failure is reported as the same ArgumentException.
			if (parameters.Length != 3)
			{
				throw new ArgumentException("Parameter list must contain user name, password and account name", "parameters");
			}

			string userName;
			string password;
			string account;

			try
			{
				userName = (string)parameters[0];
				password = (string)parameters[1];
				account = (string)parameters[2];
			}
			catch
			{
				throw new ArgumentException("Parameter list must contain user name, password and account name", "parameters");
			}

			Authenticate(userName, password, account);
		}

		/// <summary>
		/// Logs on to a server.
		/// </summary>
		/// <param name="userName">User account to use to log on.</param>
		/// <param name="password">Password to use to log on.</param>
		/// <exception cref="FtpException">Server did not accept the username or password supplied.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public void Authenticate(string userName, string password)
		{
			Authenticate(userName, password, null);
		}

		/// <summary>
		/// Logs on to a server.
		/// </summary>
		/// <param name="userName">User account to use to log on.</param>
		/// <param name="password">Password to use to log on.</param>
		/// <param name="account">Account to use to log on.</param>
		/// <returns>Server response.</returns>
		/// <exception cref="FtpException">Server did not accept the username or password supplied.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public string Authenticate(string userName, string password, string account)
		{
			// The credentials are stored before any validation or server exchange. They are stored
			// even if the logon later fails.
			authenticationParameters = new object[] { userName, password, account };

			AcquireLock();

			try
			{
				EnsureConnected();

				// An empty user name switches to anonymous logon. The default password applies
				// only in that case, so a supplied password is kept.
				if (string.IsNullOrEmpty(userName))
				{
					userName = "anonymous";

					if (string.IsNullOrEmpty(password))
					{
						password = "guest";
					}
				}

				FtpResponse response = null;

				// When userSuffix is set, the USER command carries a suffix. The reply is then
				// read in a loop that retries on an InvalidResponse error after calling
				// controlClient.Reset; any other FtpException ends the logon.
				WriteCommand("USER " + userName + userSuffix);

				if (userSuffix != null)
				{
					do
					{
						try
						{
							response = ReadResponse(0);

							break;
						}
						catch (FtpException exception)
						{
							if (exception.Status == FtpExceptionStatus.InvalidResponse)
							{
								controlClient.Reset();

								continue;
							}

							throw;
						}
					} while (response == null);
				}
				else
				{
					response = ReadResponse(0);
				}

				// A group 2 reply to USER means no password is needed, so logon completes here
				// without PASS or ACCT.
				if (response.Group == 2)
				{
					userSuffix = "";
					passwordSuffix = "";

					loggedInUser = userName;

					loggedIn = true;

					return response.RawResponse;
				}

				// Only a group 3 reply continues to PASS. Every other group is raised as an
				// FtpException carrying the server response.
				if (response.Group != 3)
				{
					throw new FtpException(response);
				}

				// edi wrapper
				if (response.RawResponse.IndexOf("edi.pubnet.org", StringComparison.Ordinal) >= 0)
				{
					detectedServerType = FtpServerType.EdiPubnet;
				}

				// If the reply yields a hash algorithm, an offset and a host, the password is
				// transformed before it is sent. Only the plain branch passes a masked copy of the
				// PASS line along with the real one.
				if (FtpProtocolHelper.ParseOneTimePasswordChallenge(response, out HashAlgorithm key, out int offset) is string remoteHost)
				{
					password = FtpSession.Digest(key, offset, password, remoteHost);

					var loginRequest = "PASS " + password + passwordSuffix;

					WriteCommand(loginRequest);
				}
				else
				{
					var loginRequest = "PASS " + password + passwordSuffix;
					// The masked copy keeps the same length as the real command, with every
					// character after "PASS " replaced by '*'.
					var loginRequestMasked = "PASS ".PadRight(loginRequest.Length, '*');

					WriteCommand(loginRequest, loginRequestMasked);
				}

				response = ReadResponse(0);

				// Logon completes after PASS. The server type is refined from the description
				// prefix, then three follow-up steps run before the suffixes are cleared and the
				// user is recorded as logged on.
				if (response.Group == 2)
				{
					//
					// When we end up here the user/password combination was accepted and
					// server has completed login to the server so we don't need ACCT command.
					//

					if (response.Description.IndexOf("Connect:Enterprise UNIX", StringComparison.Ordinal) == 0)
					{
						detectedServerType = FtpServerType.ConnectEnterpriseUnix;
					}
					else if (response.Description.IndexOf("CONNECT:Enterprise for UNIX", StringComparison.Ordinal) == 0)
					{
						detectedServerType = FtpServerType.ConnectEnterpriseUnix;
					}

					// These three calls run only on the PASS and ACCT success paths. They are
					// skipped when USER alone succeeds.
					EnableUtf8();
					ProtectDataConnections();
					ClearCachedDirectory();

					userSuffix = "";
					passwordSuffix = "";

					loggedInUser = userName;

					loggedIn = true;

					return response.RawResponse;
				}

				if (response.Group != 3)
				{
					throw new FtpException(response);
				}

				//
				// Send ACCT (account) command to the server if the server requires it.
				//

				if (detectedServerType == FtpServerType.BlueCoat && configuredProxy.ProxyType == FtpProxyType.User && !string.IsNullOrEmpty(configuredProxy.Password))
				{
					WriteCommand("ACCT " + configuredProxy.Password);
				}
				else
				{
					WriteCommand("ACCT " + (string.IsNullOrEmpty(account) ? "unknown" : account));
				}

				response = ReadResponse(0);

				if (response.Group == 2)
				{
					EnableUtf8();
					ProtectDataConnections();
					ClearCachedDirectory();

					userSuffix = "";
					passwordSuffix = "";

					loggedInUser = userName;

					loggedIn = true;

					return response.RawResponse;
				}

				// Any reply to ACCT other than group 2 fails the logon.
				throw new FtpException(response);
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// Resets all session data including login and connection state.
		/// </summary>
		/// <exception cref="FtpException">The action cannot be performed because of some server-side issues.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="IOException">A local I/O error occurred.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		/// <exception cref="SocketException">Is thrown in case of socket failure.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		public void Reinitialize()
		{
			TlsSocket tlsAdapter = null;

			TlsOptions ignoredErrors = 0;

			AcquireLock();

			try
			{
				EnsureConnected();

				// Implicit TLS cannot be reinitialized. With explicit TLS, the adapter is kept so
				// the TLS layer can be shut down after REIN.
				switch (sessionSecurityMode)
				{
					case SecurityMode.Explicit:
						tlsAdapter = controlClient.SecureSocket;
						break;

					case SecurityMode.Implicit:
						throw new FtpException("Reinitialize is not supported by this server at this time.", FtpExceptionStatus.OperationFailed);
				}

				if (tlsAdapter != null)
				{
					switch (detectedServerType)
					{
						// These server types reject REIN over explicit TLS before any command is
						// sent.
						case FtpServerType.GlobalScape:
						case FtpServerType.ConnectEnterpriseUnix:
						case FtpServerType.WsFtp:
							throw new FtpException("Reinitialize is not supported by this server at this time.", FtpExceptionStatus.OperationFailed);
					}

					// The original error mask is saved here and put back in finally. This keeps
					// the extra flags, added only for the duration of REIN, from outliving the
					// call.
					ignoredErrors = tlsAdapter.Parameters.Options;

					tlsAdapter.Parameters.Options |= TlsOptions.Quatezo_TG;

					if ((sessionOptions & FtpSessionOptions.IgnoreMoreTlsErrorsOnReinitialize) != 0)
					{
						tlsAdapter.Parameters.Options |= TlsOptions.Quatezo_S3;
					}
				}

				WriteCommand("REIN");

				FtpResponse response = ReadResponse(0);

				// A group 1 reply to REIN is followed by one more read, because the final reply
				// may arrive after an earlier transfer reply. The check below then tests that
				// later reply.
				if (response.Group == 1)
				{
					// Possibly out of band 226 response.
					response = ReadResponse(0);
				}

				if (response.Group != 2)
				{
					throw new FtpException(response);
				}

				if (tlsAdapter != null)
				{
					// After a successful REIN, the TLS layer is removed and the security mode is
					// reset to None, because the server returns to its initial state.
					controlClient.Downgrade();

					tlsAdapter = null;

					controlConnectionSecured = false;
				}

				sessionSecurityMode = SecurityMode.None;

				// HOST is re-sent only when a host name is set and both feature sets include Host.
				// Its reply is read but not checked.
				if (connectedHost != null && (serverFeatures & enabledFeatures & FtpFeatures.Host) != 0)
				{
					WriteCommand("HOST " + connectedHost);

					ReadResponse(0);
				}
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}
			finally
			{
				if (tlsAdapter != null)
				{
					tlsAdapter.Parameters.Options = ignoredErrors;
				}

				ReleaseLock();
			}
		}

		/// <inheritdoc/>
		public override void SetLastWriteTime(string remotePath, DateTime newDateTime)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			AcquireLock();

			remotePath = TrimTrailingSeparator(remotePath);

			try
			{
				EnsureConnected();

				// With MFMT, the time is sent in UTC. The fallback first issues a plain MDTM,
				// which must return group 2, and then the two-argument MDTM form with the time as
				// given. Any non-2 reply to that second command is reported as unsupported.
				if ((serverFeatures & enabledFeatures & FtpFeatures.Mfmt) != 0)
				{
					WriteCommand("MFMT " + newDateTime.ToUniversalTime().ToString("yyyyMMddHHmmss")  + " " + remotePath);

					ReadResponse(2);
				}
				else
				{
					WriteCommand("MDTM " + remotePath);

					ReadResponse(2);

					WriteCommand("MDTM " + newDateTime.ToString("yyyyMMddHHmmss") + " " + remotePath);

					FtpResponse response = ReadResponse(0);

					if (response.Group != 2)
					{
						throw new FtpException("The requested operation is not supported.", FtpExceptionStatus.OperationFailed);
					}
				}
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <inheritdoc/>
		public override long GetFileLength(string remotePath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			AcquireLock();

			try
			{
				EnsureConnected();

				return QueryFileLength(remotePath);
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <inheritdoc/>
		public override bool FileExists(string remotePath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

			// "." and "/" are treated as directories, so they are never files. This check runs
			// before path validation.
			if (remotePath == "." || remotePath == "/")
			{
				return false;
			}

			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			AcquireLock();

			try
			{
				EnsureConnected();

				return QueryFileExists(remotePath);
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <inheritdoc/>
		public override bool DirectoryExists(string remotePath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

			// "." and "/" always exist as directories, and this returns without contacting the
			// server.
			if (remotePath == "." || remotePath == "/")
			{
				return true;
			}

			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			AcquireLock();

			try
			{
				EnsureConnected();

				return QueryDirectoryExists(remotePath);
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// Sends a command to the server and returns a response.  Use this method when you need
		/// to issue a command that is not explicitly supported by this API.
		/// </summary>
		/// <param name="command">The command and any parameters to send.</param>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Command cannot be empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">The action cannot be performed because of some server-side issues.</exception>
		/// <exception cref="IOException">A local I/O error occurred.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		/// <exception cref="SocketException">Is thrown in case of socket failure.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		public void SendCommand(string command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			
			if (command.Length == 0)
			{
				throw new ArgumentException("Command cannot be empty.", "command");
			}

			AcquireLock();

			try
			{
				EnsureConnected();

				// Only the command is sent here. The caller must read the reply with ReadResponse,
				// or the next command will receive it.
				WriteCommand(command);

				//
				// The working directory may change, so it has to be re-checked.
				//
				if (command.StartsWith("cwd ", StringComparison.InvariantCultureIgnoreCase))
				{
					cachedWorkingDirectory = null;
				}
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// Reads a response from the server.  Use this method in conjunction with
		/// SendCommand when you need to issue an unsupported command.
		/// </summary>
		/// <returns>Server response.</returns>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">The action cannot be performed because of some server-side issues.</exception>
		/// <exception cref="IOException">A local I/O error occurred.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		/// <exception cref="SocketException">Is thrown in case of socket failure.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		public FtpResponse ReadResponse()
		{
			AcquireLock();

			try
			{
				EnsureConnected();

				return ReadResponse(0);
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// Checks if the underlying TCP connection is alive.
		/// </summary>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">Connection has been closed or a socket error occurred.</exception>
		public void CheckSession()
		{
			SocketException socketException = TestConnection();

			if (socketException != null)
			{
				FtpExceptionStatus status;

				// The code maps this one native error to ConnectionClosed. Every other socket
				// error becomes SocketError.
				int error = socketException.NativeErrorCode;

				if (error == 10054)
				{
					status = FtpExceptionStatus.ConnectionClosed;
				}
				else
				{
					status = FtpExceptionStatus.SocketError;
				}

				throw new FtpException(socketException, status);
			}
		}

		/// <summary>
		/// Returns the state of the connection; ignores get data channel state.
		/// </summary>
		/// <returns>Connection state.</returns>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		public FtpConnectionState GetConnectionState()
		{
			if (sessionState == RemoteFileSystemState.Disposed)
			{
				throw new ObjectDisposedException(ComponentName);
			}

			// When connected is false, the state reports not connected with error code 0, and
			// the socket is never probed.
			if (!connected)
			{
				return new FtpConnectionState(false, 0);
			}

			SocketException socketException = TestConnection();

			if (socketException == null)
			{
				return FtpConnectionState.ConnectedState;
			}

			return new FtpConnectionState(false, socketException.NativeErrorCode);
		}

		/// <summary>
		/// Receives next response from the server in non-blocking way.
		/// </summary>
		/// <param name="timeLimit">Time limit (in seconds).</param>
		/// <returns>Response or null if there is no complete response available in given timeLimit or right away.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Is thrown if a value is out of range of valid values.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if cannot flush control connection because the object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">The action cannot be performed because of some server-side issues.</exception>
		/// <exception cref="IOException">A local I/O error occurred.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		/// <exception cref="SocketException">Is thrown in case of socket failure.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		public FtpResponse Flush(int timeLimit)
		{
			if (timeLimit < 0)
			{
				throw new ArgumentOutOfRangeException("timeLimit", timeLimit, "Argument is out of range of valid values.");
			}

			AcquireLock();

			try
			{
				EnsureConnected();

				BaseSocket controlConnection = controlClient.CoreSocket;

				// The ReceivingReply state (a command sent, its reply not read) first polls briefly
				// and returns null if nothing is ready. Transferring and Closing are forced back to
				// Ready. All of these then fall through to the Ready case.
				switch (sessionState)
				{
					case RemoteFileSystemState.ReceivingReply:
						if (!controlConnection.Poll(1, PollMode.Read))
						{
							return null;
						}

						// When the poll succeeds but reports no data, the server has closed the
						// control connection.
						if (controlConnection.Available == 0)
						{
							throw new FtpException("The server has closed the connection.", FtpExceptionStatus.ConnectionClosed);
						}

						goto case RemoteFileSystemState.Ready;

					case RemoteFileSystemState.Transferring:
						SetState(RemoteFileSystemState.Ready);
						goto case RemoteFileSystemState.Ready;

					case RemoteFileSystemState.Closing:
						SetState(RemoteFileSystemState.Ready);
						goto case RemoteFileSystemState.Ready;

					default:
						throw new InvalidOperationException(string.Format("Cannot flush control connection because the Ftp object is {0}.", sessionState.ToString().ToLower()));

					case RemoteFileSystemState.Ready:
						// timeLimit is given in seconds and the poll takes microseconds.
						// For example, 5 becomes 5000000.
						if (!controlConnection.Poll(timeLimit * 1000000, PollMode.Read))
						{
							// Status requested but server has not issued any response within timeLimit.
							SetState(RemoteFileSystemState.ReceivingReply);

							return null;
						}

						// When the poll succeeds but reports no data, the server has closed the
						// control connection.
						if (controlConnection.Available == 0)
						{
							throw new FtpException("The server has closed the connection.", FtpExceptionStatus.ConnectionClosed);
						}

						FtpResponse response = ReadResponse(0);

						// A group 1 or 3 reply is preliminary, so one more reply is read and
						// returned in its place.
						if (response.Group == 1 || response.Group == 3)
						{
							return ReadResponse(0);
						}

						return response;
				}
			}
			catch (Exception exception)
			{
				HandleException(exception);
				throw;
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// Uploads unique file on the ftp server.
		/// </summary>
		/// <param name="sourceStream">The source stream.</param>
		/// <returns>Unique file name.</returns>
		public string UploadUniqueFile(Stream sourceStream)
		{
			if (sourceStream == null)
			{
				throw new ArgumentNullException("sourceStream");
			}

			FtpResponse response = UploadStream("STOU", null, null, null, null, sourceStream, 0, 0, -1, true).Response;

			return FtpProtocolHelper.ParseUniqueFileName(response.Description);
		}

		/// <summary>
		/// Uploads unique file on the ftp server.
		/// </summary>
		/// <param name="localPath">The local file path.</param>
		/// <returns>Unique file name.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">The action cannot be performed because of some server-side issues.</exception>
		/// <exception cref="IOException">A local I/O error occurred.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		/// <exception cref="SocketException">Is thrown in case of socket failure.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		public string UploadUniqueFile(string localPath)
		{
			if (localPath == null)
			{
				throw new ArgumentNullException("localPath");
			}
			
			if (localPath.IndexOfAny(FileSystemPath.s_invalidPathChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "localPath");
			}

			if (localPath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "localPath");
			}

			FtpResponse response = RootAppendFile("STOU", null, localPath, 0, 0, -1, false).Response;

			return FtpProtocolHelper.ParseUniqueFileName(response.Description);
		}

		/// <summary>
		/// Sends NOOP command to keep alive the connection or test if it is still open.
		/// </summary>
		/// <exception cref="FtpException">The action cannot be performed because of some server-side issues.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="IOException">A local I/O error occurred.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		/// <exception cref="SocketException">Is thrown in case of socket failure.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		public void KeepAlive()
		{
			SendSimpleCommand("NOOP");
		}

		/// <summary>
		/// Returns name of this system handler implementation as per IETF RFC "Official System Names, Keywords and File Formats [in IANA domain]".
		/// </summary>
		/// <returns>System name.</returns>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="IOException">A local I/O error occurred.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		/// <exception cref="SocketException">Is thrown in case of socket failure.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		public string GetSystemName()
		{
			string systemName = SendSimpleCommand("SYST").RawResponse;

			return FtpProtocolHelper.ParseSystemName(systemName);
		}

		/// <summary>
		/// Executes the site command on the server.
		/// </summary>
		/// <param name="command">Command and arguments exactly as they will appear after "site " prefix.</param>
		/// <returns>Raw response.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">The action cannot be performed because of some server-side issues.</exception>
		/// <exception cref="IOException">A local I/O error occurred.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		/// <exception cref="SocketException">Is thrown in case of socket failure.</exception>
		/// <exception cref="AuthenticationException">Is thrown if authentication failed.</exception>
		public string Site(string command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			if (command.Length == 0)
			{
				throw new ArgumentException("Command cannot be empty.", "command");
			}

			FtpResponse response = SendSimpleCommand("SITE " + command);

			return response.RawResponse;
		}

		/// <inheritdoc/>
		public override void DeleteFile(string remotePath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}
			
			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			SendSimpleCommand("DELE " + remotePath);
		}

		/// <inheritdoc/>
		public override void SetCurrentDirectory(string remotePath)
		{
			// Matching the cached directory returns without any command. This includes null when
			// the cache is empty, which returns before the null check.
			if (remotePath == cachedWorkingDirectory)
			{
				return;
			}

			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

			// Trailing separators are trimmed only when Alririix_I4I is set and the path is longer
			// than one character, so "/" alone is kept.
			if (cacheWorkingDirectory && remotePath.Length > 1)
			{
				remotePath = remotePath.TrimEnd(FileSystemPath.DirectorySeparatorChars);
			}

			// An empty path, possibly left empty after trimming, sends CWD with no argument.
			if (remotePath.Length == 0)
			{
				SendSimpleCommand("CWD");

				return;
			}

			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			// "." is a no-op. ".." maps to CDUP. Otherwise the cache is updated for rooted paths,
			// combined for relative paths when it is known, and cleared when it cannot be derived.
			if (remotePath != ".")
			{
				if (remotePath == "..")
				{
					SendSimpleCommand("CDUP");

					if (cacheWorkingDirectory && cachedWorkingDirectory != null)
					{
						cachedWorkingDirectory = FileSystemPath.GetRemoteDirectoryName(cachedWorkingDirectory);

						return;
					}

					cachedWorkingDirectory = null;

					return;
				}

				SendSimpleCommand(GetChangeDirectoryCommand(remotePath));

				if (IsPathRooted(remotePath))
				{
					cachedWorkingDirectory = remotePath;
				}
				else if (cacheWorkingDirectory && cachedWorkingDirectory != null)
				{
					cachedWorkingDirectory = FileSystemPath.Combine(cachedWorkingDirectory, remotePath);
				}
				else
				{
					cachedWorkingDirectory = null;
				}
			}
		}

		/// <inheritdoc/>
		public override void DeleteDirectory(string remotePath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			SendSimpleCommand("RMD " + remotePath);
		}

		/// <inheritdoc/>
		public override string GetCurrentDirectory()
		{
			FtpResponse response = SendSimpleCommand("PWD");

			// A 230 reply to PWD yields an empty directory instead of a parsed path. In this case
			// the cache is left unchanged.
			if (response.Code == 230)
			{
				return "";
			}

			string currentDirectory = FtpProtocolHelper.ParseWorkingDirectory(response.RawResponse);

			if (currentDirectory == null)
			{
				throw new FtpException(string.Format("Unable to parse server response to {0} command.", "PWD"), FtpExceptionStatus.InvalidResponse);
			}

			cachedWorkingDirectory = currentDirectory;

			return currentDirectory;
		}

		/// <inheritdoc/>
		public override DateTime GetLastWriteTime(string remotePath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}

			if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0)
			{
				throw new ArgumentException("Illegal characters in path.", "remotePath");
			}

			if (remotePath.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "remotePath");
			}

			remotePath = TrimTrailingSeparator(remotePath);

			// For this server type, the time is read from an MLST fact listing. All other servers
			// use MDTM.
			if (detectedServerType == FtpServerType.VShell)
			{
				string listing = SendSimpleCommand("MLST " + RemoveListOptions(remotePath)).RawResponse;

				string listingNormalized = FtpProtocolHelper.ParseMachineListingFacts(listing);

				FtpFileInfo info = FtpFileInfo.Parse(this, listingNormalized, FtpListingCommand.MachineProcessingList);

				return info.LastWriteTime;
			}

			string fileTime = SendSimpleCommand("MDTM " + remotePath).RawResponse;

			return FtpProtocolHelper.ParseModificationTime(fileTime);
		}

		/// <summary>
		/// Uploads a file to the server server.
		/// </summary>
		/// <param name="sourceStream">Stream to read file content from.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <returns>Number of bytes uploaded or -1 if the file has already been uploaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public long UploadFile(Stream sourceStream, string remotePath)
		{
			return UploadStream("STOR", remotePath, remotePath, null, null, sourceStream, 0, 0, -1, true).BytesTransferred;
		}

		/// <summary>
		/// Uploads a file to the remote server.
		/// </summary>
		/// <param name="localPath">Path to a local file to read file content from.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <returns>Number of bytes uploaded or -1 if the file has already been uploaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">Local path is not a file path or you do not have permission to access it.</exception>
		public long UploadFile(string localPath, string remotePath)
		{
			return RootAppendFile("STOR", remotePath, localPath, 0, 0, -1, false).BytesTransferred;
		}

		/// <summary>
		/// Uploads a file to the server server.
		/// </summary>
		/// <param name="sourceStream">Stream to read file content from.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <param name="remoteOffset">Offset of a remote file to start the upload to.</param>
		/// <param name="length">Number of bytes to upload.</param>
		/// <returns>Number of bytes uploaded or -1 if the file has already been uploaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public long UploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length)
		{
			return UploadStream("STOR", remotePath, remotePath, null, null, sourceStream, remoteOffset, 0, length, true).BytesTransferred;
		}

		/// <summary>
		/// Uploads a file to the remote server.
		/// </summary>
		/// <param name="localPath">Path to a local file to read file content from.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <param name="localOffset">Offset of a file on local file system to start the upload from.</param>
		/// <param name="remoteOffset">Offset of a remote file to start the upload to.</param>
		/// <param name="length">Number of bytes to upload.</param>
		/// <returns>Number of bytes uploaded or -1 if the file has already been uploaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">Local path is not a file path or you do not have permission to access it.</exception>
		public long UploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length)
		{
			return RootAppendFile("STOR", remotePath, localPath, remoteOffset, localOffset, length, false).BytesTransferred;
		}

		/// <summary>
		/// Appends file on the server with information from the source stream.
		/// </summary>
		/// <param name="sourceStream">Stream to read file content from.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <returns>Number of bytes uploaded or -1 if the file has already been uploaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public long AppendFile(Stream sourceStream, string remotePath)
		{
			return UploadStream("APPE", remotePath, remotePath, null, null, sourceStream, 0, 0, -1, true).BytesTransferred;
		}

		/// <summary>
		/// Appends file on the server from localPath.
		/// </summary>
		/// <param name="localPath">Path to a local file to read file content from.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <returns>Number of bytes uploaded or -1 if the file has already been uploaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">Local path is not a file path or you do not have permission to access it.</exception>
		public long AppendFile(string localPath, string remotePath)
		{
			return RootAppendFile("APPE", remotePath, localPath, 0, 0, -1, false).BytesTransferred;
		}

		/// <summary>
		/// Appends file on the server from data stream with the specified offset to the length.
		/// </summary>
		/// <param name="sourceStream">Stream to read file content from.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <param name="length">Number of bytes to upload.</param>
		/// <returns>Number of bytes uploaded or -1 if the file has already been uploaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public long AppendFile(Stream sourceStream, string remotePath, long length)
		{
			return UploadStream("APPE", remotePath, remotePath, null, null, sourceStream, 0, 0, length, true).BytesTransferred;
		}

		/// <summary>
		/// Appends file on the server from localPath with the specified offset to the length.
		/// </summary>
		/// <param name="localPath">Path to a local file to read file content from.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <param name="localOffset">Offset of a file on local file system to start the upload from.</param>
		/// <param name="length">Number of bytes to upload.</param>
		/// <returns>Number of bytes uploaded or -1 if the file has already been uploaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="FtpException">Local path is not a file path or you do not have permission to access it.</exception>
		public long AppendFile(string localPath, string remotePath, long localOffset, long length)
		{
			return RootAppendFile("APPE", remotePath, localPath, 0, localOffset, length, false).BytesTransferred;
		}

		/// <summary>
		/// Appends file on the server from data stream with localOffset to the length.
		/// </summary>
		/// <param name="data">Stream to read file content from.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <param name="localOffset">Offset of a file on local file system to start the upload from.</param>
		/// <param name="length">Number of bytes to upload.</param>
		/// <returns>Number of bytes uploaded or -1 if the file has already been uploaded completely.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public long AppendFile(Stream data, string remotePath, long localOffset, long length)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// The caller's position is restored after the upload, but only if the upload returns
			// normally. An exception leaves the stream at wherever the transfer stopped.
			long position = data.Position;

			// The stream is positioned at localOffset from the start before APPE, so the read
			// begins there.
			data.Seek(localOffset, SeekOrigin.Begin);

			long transferredBytes = UploadStream("APPE", remotePath, remotePath, null, null, data, 0, localOffset, length, true).BytesTransferred;

			data.Seek(position, SeekOrigin.Begin);

			return transferredBytes;
		}

		/// <summary>
		/// Returns checksum methods supported by the server.
		/// </summary>
		/// <returns>Checksum methods.</returns>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		public FtpChecksumType[] GetSupportedChecksumTypes()
		{
			bool lockTaken = false;

			FtpChecksumType[] result;

			try
			{
				// The feature flags are read under the lock. Only the first feature set is checked
				// here, unlike the command paths, which use the intersection of both.
				Monitor.Enter(syncRoot, ref lockTaken);

				if (!connected)
				{
					throw new InvalidOperationException("Not logged on.");
				}

				ArrayList types = new ArrayList();

				// The result lists CRC, then MD5, then SHA1, containing only the types whose flags
				// are set. If none are set, it is an empty array.
				if ((serverFeatures & FtpFeatures.XcrcChecksum) != 0)
				{
					types.Add(FtpChecksumType.Crc);
				}

				if ((serverFeatures & FtpFeatures.Xmd5Hash) != 0)
				{
					types.Add(FtpChecksumType.MD5);
				}

				if ((serverFeatures & FtpFeatures.Xsha1Hash) != 0)
				{
					types.Add(FtpChecksumType.SHA1);
				}

				result = (FtpChecksumType[])types.ToArray(typeof(FtpChecksumType));
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(syncRoot);
				}
			}

			return result;
		}

		/// <summary>
		/// Calculates remote file checksum.
		/// </summary>
		/// <param name="type">Checksum algorithm.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <returns>Checksum.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Is thrown if a value is out of range of valid values.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public string GetRemoteChecksum(FtpChecksumType type, string remotePath)
		{
			return QueryRemoteChecksum(type, remotePath, 0, -1);
		}

		/// <summary>
		/// Calculates remote file checksum.
		/// </summary>
		/// <param name="type">Checksum algorithm.</param>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <param name="offset">Offset in bytes relative to a file origin.</param>
		/// <param name="count">Number of bytes.</param>
		/// <returns>Checksum.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Is thrown if a value is out of range of valid values.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public string GetRemoteChecksum(FtpChecksumType type, string remotePath, int offset, long count)
		{
			// Only count is range-checked here. The offset is passed through unchecked.
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
			}

			return QueryRemoteChecksum(type, remotePath, offset, count);
		}

		/// <summary>
		/// Calculates local file checksum.
		/// </summary>
		/// <param name="type">Checksum algorithm.</param>
		/// <param name="localPath">Path to a local file.</param>
		/// <returns>Checksum.</returns>
		public static string CalculateLocalChecksum(FtpChecksumType type, string localPath)
		{
			return RootChecksum(type, localPath, 0, -1);
		}

		/// <summary>
		/// Calculates local file checksum.
		/// </summary>
		/// <param name="type">Checksum algorithm.</param>
		/// <param name="localPath">Path to a local file.</param>
		/// <param name="offset">Offset in bytes relative to a file origin.</param>
		/// <param name="count">Number of bytes.</param>
		/// <returns>Checksum.</returns>
		public static string CalculateLocalChecksum(FtpChecksumType type, string localPath, int offset, long count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
			}

			return RootChecksum(type, localPath, offset, count);
		}

		/// <summary>
		/// Calculates checksum for a data stream.
		/// </summary>
		/// <param name="type">Checksum algorithm.</param>
		/// <param name="input">Data stream.</param>
		/// <returns>Checksum.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		public static string CalculateLocalChecksum(FtpChecksumType type, Stream input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			return RootChecksum(type, input, -1);
		}

		/// <summary>
		/// Calculates checksum for a data stream.
		/// </summary>
		/// <param name="type">Checksum algorithm.</param>
		/// <param name="input">Data stream.</param>
		/// <param name="count">Number of bytes to read from the stream starting at the current position.</param>
		/// <returns>Checksum.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Is thrown if a value is out of range of valid values.</exception>
		public static string CalculateLocalChecksum(FtpChecksumType type, Stream input, long count)
		{
			// No null check is done here on input, unlike the overload without a count.
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
			}

			return RootChecksum(type, input, count);
		}

		/// <summary>
		/// Returns a stream to write downloaded file to.
		/// </summary>
		/// <param name="remotePath">Path of a remote file relative to a current working directory.</param>
		/// <returns>Data stream.</returns>
		/// <exception cref="ArgumentNullException">Is thrown if a required argument is a null reference.</exception>
		/// <exception cref="ArgumentException">Is thrown if a required argument is empty.</exception>
		/// <exception cref="ObjectDisposedException">Is thrown if the object has been disposed.</exception>
		/// <exception cref="InvalidOperationException">Is thrown if object is not connected to a server or close to being connected (or disconnected from a server).</exception>
		public Stream GetDownloadStream(string remotePath)
		{
			return GetDownloadStream(remotePath, SeekOrigin.Begin, 0);
		}
	}
}
