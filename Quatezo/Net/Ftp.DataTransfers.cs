using System;
using Quatezo.IO;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Quatezo.Net
{
  public partial class Ftp
  {
    /// <summary>
    /// Begins asynchronously appending the contents of a stream to a remote file.
    /// </summary>
    /// <param name="sourceStream">The <see cref="System.IO.Stream">Stream</see> containing the contents that should be appended.</param>
    /// <param name="remotePath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the remote existing file.</param>
    /// <param name="callback">The AsyncCallback delegate.</param>
    /// <param name="state">An object containing state information for this asynchronous request.</param>
    /// <returns>An <see cref="System.IAsyncResult">IAsyncResult</see> that references the asynchronous request.</returns>
    public IAsyncResult BeginAppendFile (Stream sourceStream, string remotePath, AsyncCallback callback, object state)
    {
      if (sourceStream == null) {
        throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
      }

      FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
      // -1 means the whole stream from its current position is appended.
      return BeginInvokeMethod(callback, state, global::FtpMethodInfoStore.AppendFileFromStream, sourceStream, remotePath, -1);
    }

    /// <summary>
    /// Begins asynchronously appending the contents of a stream to a remote file.
    /// </summary>
    /// <param name="sourceStream">The <see cref="System.IO.Stream">Stream</see> containing the contents that should be appended.</param>
    /// <param name="remotePath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the remote file.</param>
    /// <param name="state">An object containing state information for this asynchronous request.</param>
    /// <returns>An <see cref="System.IAsyncResult">IAsyncResult</see> that references the asynchronous request.</returns>
    public IAsyncResult BeginAppendFile (Stream sourceStream, string remotePath, object state)
    {
      // With no callback given, the completion is routed to OnAppendFileCompleted, which raises
      // AppendFileCompleted.
      return BeginAppendFile(sourceStream, remotePath, OnAppendFileCompleted, state);
    }

    /// <summary>
    /// Begins asynchronously appending the contents of a stream to a remote file.
    /// </summary>
    /// <param name="sourceStream">The <see cref="System.IO.Stream">Stream</see> containing the contents that should be appended.</param>
    /// <param name="remotePath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the remote file.</param>
    /// <returns>An <see cref="System.IAsyncResult">IAsyncResult</see> that references the asynchronous request.</returns>
    public IAsyncResult BeginAppendFile (Stream sourceStream, string remotePath)
    {
      return BeginAppendFile(sourceStream, remotePath, OnAppendFileCompleted, null);
    }

    /// <summary>
    /// Begins asynchronously appending a local file to a remote file.
    /// </summary>
    /// <param name="localPath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the local file that should be appended.</param>
    /// <param name="remotePath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the remote file.</param>
    /// <param name="callback">The AsyncCallback delegate.</param>
    /// <param name="state">An object containing state information for this asynchronous request.</param>
    /// <returns>An <see cref="System.IAsyncResult">IAsyncResult</see> that references the asynchronous request.</returns>
    public IAsyncResult BeginAppendFile (string localPath, string remotePath, AsyncCallback callback, object state)
    {
      FileSystemPath.ValidateLocalPath(localPath, "localPath");
      FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
      // Offset 0 and length -1 mean the whole local file is appended.
      return BeginInvokeMethod(callback, state, global::FtpMethodInfoStore.AppendFileFromPath, localPath, remotePath, 0, -1);
    }

    /// <summary>
    /// Begins asynchronously appending a local file to a remote file.
    /// </summary>
    /// <param name="localPath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the local file that should be appended.</param>
    /// <param name="remotePath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the remote file.</param>
    /// <param name="state">An object containing state information for this asynchronous request.</param>
    /// <returns>An <see cref="System.IAsyncResult">IAsyncResult</see> that references the asynchronous request.</returns>
    public IAsyncResult BeginAppendFile (string localPath, string remotePath, object state)
    {
      return BeginAppendFile(localPath, remotePath, OnAppendFileCompleted, state);
    }

    /// <summary>
    /// Begins asynchronously appending a local file to a remote file.
    /// </summary>
    /// <param name="localPath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the local file that should be appended.</param>
    /// <param name="remotePath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the remote file.</param>
    /// <returns>An <see cref="System.IAsyncResult">IAsyncResult</see> that references the asynchronous request.</returns>
    public IAsyncResult BeginAppendFile (string localPath, string remotePath)
    {
      return BeginAppendFile(localPath, remotePath, OnAppendFileCompleted, null);
    }

    #region Extensions

    #region SendCommand

    internal UploadResult UploadStream (string command, string argument, string remotePath, FileSystem sourceFileSystem, string sourcePath, Stream sourceStream, long remoteOffset, long localOffset, long length, bool fireEvents)
    {
      if (command == null)
      {
        throw new ArgumentNullException("command");
      }
      else if (command.Length == 0)
      {
        throw new ArgumentException("Command cannot be empty.", "command");
      }

      if (remotePath == null) {
        // Only STOU may have no remote path. It is also sent without an argument, as the following
        // code shows.
        if (command != "STOU") {
          throw new ArgumentNullException("remotePath");
        }
      } else {
        if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0) {
          throw new ArgumentException("Illegal characters in path.", "remotePath");
        }
        if (remotePath.Length == 0) {
          throw new ArgumentException("Path cannot be empty.", "remotePath");
        }
      }

      if (sourceStream == null)
      {
        throw new ArgumentNullException("sourceStream");
      }
      if (remoteOffset < 0L)
      {
        throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
      }
      if (length < -1L)
      {
        throw new ArgumentOutOfRangeException("length", length, "Argument is out of range of valid values.");
      }

      // Every command except STOU gets the argument appended after a space.
      if (command != "STOU")
      {
        command = command + " " + argument;
      }

      if (sourceStream.CanSeek)
      {
        long remaining = (sourceStream.Length - sourceStream.Position);
        if (length >= 0L)
        {
          // For a seekable source, the length is clamped to what remains. For example, with Length
          // 1000 and Position 200, -1 becomes 800 and 500 stays 500.
          length = Math.Min(remaining, length);
        }
        else
        {
          length = remaining;
        }
      }

      FileSystemProgressEventArgs progressArgs;

      // fire an initial progress event to allow for a progress bar to be
      // set up, and for the file name to be displayed, etc.
      if (fireEvents)
      {
        progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, TransferState.Loading, 0L, 0L, sourceFileSystem, sourcePath, null, this, remotePath, null, sourceStream, localOffset, remoteOffset, length, null, false);
        OnProgress(progressArgs);
        if (progressArgs.Skip)
        {
          // A skipped transfer is reported with -1 bytes and no result value, and no transfer is
          // started.
          return new UploadResult { Response = null, BytesTransferred = -1L };
        }
        // The handler may change the destination path, so the path from the event is used from
        // here on.
        remotePath = progressArgs.DestinationPath;
      }

      AcquireLock();

      try
      {
        // determine the least common denominator to use for transfer acceptance testing,
        // and combine unsupported flags with the disabled feature flags
        EnsureConnected();

        // initiate transfer process
        dataStream = new global::FtpUploadStream(this, dataStream, command, remoteOffset, length, remotePath);
        throttledStream = new global::ThrottledStream(dataStream);
        throttledStream.MaxDownloadSpeed = maxDownloadSpeed;
        throttledStream.MaxUploadSpeed = maxUploadSpeed;

        StartTransfer(false, false, command, dataStream, sourceFileSystem, sourcePath, remoteOffset, localOffset, TransferState.Writing, remotePath, sourceStream, length, null);
      }
      catch (Exception ex)
      {
        // If setup fails, the state taken at the start is released before the error is passed on
        // and rethrown.
        ReleaseLock();
        HandleException(ex);

        throw;
      }

      long transferred = 0L;
      UploadResult result;

      try
      {
        // start sending data to the server
        if (sentTransferMode == FtpTransferMode.ZlibCompressed)
        {
          global::ZlibCompressor stream = new global::ZlibCompressor();
          byte[] inputBuffer = new byte[49152];
          Int32 inputBufferUsed = 0;
          Int32 bytesRead = 0;

          bool cancel = false;
          while (true)
          {
            bytesRead = 0;

            // The compressor is driven as a state machine. In state A, input is read and fed in,
            // and a zero-byte read passes the C flag to finish the stream. In state B, output is
            // drained into the send buffer until uploadChunkSize bytes are collected. State C falls
            // through to flush what remains.
            switch (stream.State)
            {
              case global::CompressorState.NeedsInput:
                bytesRead = inputBuffer.Length;

                if (length >= 0L)
                {
                  // This keeps the read from going past the requested length. For example, with
                  // length 100000 and 98304 bytes already read, only min(1696, 49152) = 1696 bytes
                  // are requested. Once the limit is reached, the request is 0 and no read is
                  // made.
                  bytesRead = (Int32)Math.Min(length - transferred, bytesRead);
                }

                if (bytesRead != 0)
                {
                  bytesRead = sourceStream.Read(inputBuffer, 0, bytesRead);
                }

                transferred += bytesRead;

                if (bytesRead == 0)
                {
                  stream.Feed(inputBuffer, 0, 0, global::FlushMode.Finish);
                }
                else
                {
                  stream.Feed(inputBuffer, 0, bytesRead, global::FlushMode.None);
                }

                continue;

              case global::CompressorState.OutputReady:
                inputBufferUsed += stream.Drain(transferBuffer, inputBufferUsed, uploadChunkSize - inputBufferUsed);

                if (inputBufferUsed < uploadChunkSize)
                {
                  // Output keeps being collected until the send buffer is full, so each write
                  // carries a full block when possible.
                  continue;
                }
                break;

              case global::CompressorState.Finished:
                break;
            }

            // An empty output buffer after the finishing state means everything has been sent.
            if (inputBufferUsed <= 0)
            {
              break;
            }

            throttledStream.Write(transferBuffer, 0, inputBufferUsed);
            // The buffer is reset so the next drain starts filling it at offset zero.
            inputBufferUsed = 0;

            UpdateLastActivity();

            lock (syncRoot)
            {
              if (abortRequested)
              {
                cancel = true;
                break;
              }
            }
          }

          if (cancel)
          {
            throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.Canceled);
          }

          // The bytesRead argument here is whatever the last read left, not a total; transferred
          // holds the total.
          progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, currentTransferState, transferred, bytesRead, sourceFileSystem, sourcePath, null, this, remotePath, null, sourceStream, remoteOffset, localOffset, length, null, false);
          OnProgress(progressArgs);
        }
        else
        {
          while (true)
          {
            Int32 bytesRead = uploadChunkSize;
            if (length >= 0L)
            {
              bytesRead = (Int32)Math.Min(length - transferred, bytesRead);
            }

            if (bytesRead != 0)
            {
              bytesRead = sourceStream.Read(transferBuffer, 0, bytesRead);
            }

            // A zero-byte read is treated as the end of the source. A final progress event is
            // fired with the running total before the loop ends.
            if (bytesRead == 0)
            {
              progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, currentTransferState, transferred, bytesRead, sourceFileSystem, sourcePath, null, this, remotePath, null, sourceStream, remoteOffset, localOffset, length, null, false);
              OnProgress(progressArgs);
              break;
            }

            // Data is written before the total is increased, so a failed write is not counted as
            // transferred.
            throttledStream.Write(transferBuffer, 0, bytesRead);
            transferred += bytesRead;

            UpdateLastActivity();

            if (bytesRead > 0)
            {
              progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, currentTransferState, transferred, bytesRead, sourceFileSystem, sourcePath, null, this, remotePath, null, sourceStream, remoteOffset, localOffset, length, null, false);
              OnProgress(progressArgs);
            }
            // Cancellation is checked after each block under the lock, so at most one block is
            // sent after a cancel request.
            lock (syncRoot)
            {
              if (abortRequested)
              {
                throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.Canceled);
              }
            }
          }
        }

        result = new UploadResult { Response = dataStream.ActiveResponse, BytesTransferred = transferred };
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
      finally
      {
        // In Block mode the transfer object is kept for later transfers; in every other mode it is
        // dropped.
        if (sentTransferMode != FtpTransferMode.Block)
        {
          dataStream = null;
        }
        // The data stream is closed on every path, including after a cancel or an error.
        if (throttledStream != null)
        {
          throttledStream.Close();
          throttledStream = null;
        }
      }

      // When events are off, the caller is expected to report completion itself, as RootAppendFile
      // does.
      if (fireEvents)
      {
        progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, TransferState.LoadComplete, transferred, 0L, sourceFileSystem, sourcePath, null, this, remotePath, null, sourceStream, localOffset, remoteOffset, length, null, false);
        OnProgress(progressArgs);
      }

      return result;
    }

    private long DownloadStream(string command, bool listing, string remotePath, long remoteLength, FileSystem destinationFileSystem, string destinationPath, Stream destinationStream, long remoteOffset, bool fireEvents, bool verify)
    {
      // assert the length of the remote file
      if (querySizeBeforeDownload && remoteLength == -1L)
      {
        try
        {
          // If the size lookup fails, only a trace is written, and remoteLength stays -1, meaning
          // unknown.
          remoteLength = QueryFileLength(remotePath);
        }
        catch (FtpException)
        {
          // Can't get file size, but ignore it...
          ReportDebugInformation(TraceEventType.Verbose, global::FtpTraceType.Info, "Unable to obtain file information. FileLength is not available.");
        }
      }
      // The length is turned into the number of bytes left after the offset. For example, 1000
      // with an offset of 300 gives 700. If the offset is at or past the length, the value is left
      // unchanged.
      if (remoteLength > remoteOffset)
      {
        remoteLength -= remoteOffset;
      }

      // Progress events are raised only for RETR commands, so listings and other downloads run
      // without them.
      bool isRetrieve = command.StartsWith("RETR ");

      FileSystemProgressEventArgs progressArgs;

      // fire an initial progress event to allow for a progress bar to be
      // set up, and for the file name to be displayed, etc.
      if (isRetrieve)
      {
        if (fireEvents)
        {
          progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, TransferState.StartReading, 0L, 0L, this, remotePath, null, destinationFileSystem, destinationPath, null, null, remoteOffset, 0L, remoteLength, destinationStream, false);
          OnProgress(progressArgs);
          if (progressArgs.Skip)
          {
            // A skipped download returns -1 rather than a byte count.
            return -1L;
          }
          remotePath = progressArgs.SourcePath;
        }
      }

      // Only a listing parser as the destination enables the early stop further down.
      global::FtpListingStream listParser = destinationStream as global::FtpListingStream;

      AcquireLock();

      // initiate transfer process
      try
      {
        dataStream = new global::FtpDownloadStream(this, dataStream, command, remoteOffset, remoteLength);
        throttledStream = new global::ThrottledStream(dataStream);
        throttledStream.MaxDownloadSpeed = maxDownloadSpeed;
        throttledStream.MaxUploadSpeed = maxUploadSpeed;

        StartTransfer(true, listing, command, dataStream, destinationFileSystem, destinationPath, remoteOffset, 0, verify ? TransferState.WriteComplete : TransferState.Reading, remotePath, null, remoteLength, destinationStream);
      }
      catch (Exception ex)
      {
        ReleaseLock();
        HandleException(ex);
        throw;
      }

      long transferred = 0L;

      // start reading the response
      try
      {
        Stream inputStream = throttledStream;
        if (sentTransferMode == FtpTransferMode.ZlibCompressed)
        {
          // In zlib mode the incoming data is wrapped so it is decompressed before being written
          // to the destination.
          inputStream = new global::ZlibInputStream(inputStream, false);
        }

        bool cancel = false;
        int count;
        while ((count = inputStream.Read(transferBuffer, 0, downloadChunkSize)) > 0)
        {
          destinationStream.Write(transferBuffer, 0, count);

          transferred += count;
          UpdateLastActivity();
          if (isRetrieve)
          {
            progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, verify ? TransferState.WriteComplete : TransferState.Reading, transferred, count, this, remotePath, null, destinationFileSystem, destinationPath, null, null, remoteOffset, 0L, remoteLength, destinationStream, false);
            OnProgress(progressArgs);
          }

          // The listing parser can signal that it has enough data, which stops reading before the
          // server closes the stream.
          if (listParser != null && listParser.IsCancelled)
          {
            break;
          }

          lock (syncRoot)
          {
            if (abortRequested)
            {
              cancel = true;
              break;
            }
          }
        }

        if (cancel)
        {
          throw new FileOperationException("The operation was cancelled.", FileOperationExceptionStatus.Canceled);
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }
      finally
      {
        if (throttledStream != null)
        {
          throttledStream.Close();
          throttledStream = null;
        }
        if (sentTransferMode != FtpTransferMode.Block)
        {
          dataStream = null;
        }
      }

      if (isRetrieve)
      {
        if (fireEvents)
        {
          progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, TransferState.ReadComplete, transferred, 0L, this, remotePath, null, destinationFileSystem, destinationPath, null, null, remoteOffset, 0L, remoteLength, destinationStream, false);
          OnProgress(progressArgs);
        }
      }

      return transferred;
    }

    #endregion

    private FtpResponse SendSimpleCommand (string command)
    {
      AcquireLock();
      try {
        // determine the least common denominator to use for transfer acceptance testing,
        // and combine unsupported flags with the disabled feature flags
        EnsureConnected();

        WriteCommand(command);

        // The reply is read with the argument 2, the same value GetRemoteChecksum passes.
        return ReadResponse(2);
      } catch (Exception ex) {
        HandleException(ex);
        throw;
      } finally {
        ReleaseLock();
      }
    }

    internal string[] GetRawList(string path, FtpListingCommand listingType)
    {
      string listCommand;
      global::FtpListingStream listParser;

      ArrayList lines = new ArrayList();

      try
      {
        EnsureConnected();

        switch (listingType)
        {
          case FtpListingCommand.List:
            listCommand = "LIST";

            if (showHiddenFiles) {
              listCommand += " -la";
            }
            break;

          case FtpListingCommand.MachineProcessingList:
            // MLSD uses the path in the form RemoveListOptions returns, instead of passing it on
            // unchanged.
            path = RemoveListOptions(path);
            listCommand = "MLSD";

            break;

          case FtpListingCommand.NameList:
            listCommand = "NLST";
            break;

          default:
            throw new ArgumentException("Unknown listing type.", "listingType");
        }

        // A null or empty path lists the current directory with the command alone.
        if (!string.IsNullOrEmpty(path))
        {
          listCommand += " " + path;
        }

        // The parser appends each parsed line to the lines list, which is returned after the
        // download completes.
        listParser = new global::FtpListingStream(this, null, false, null, listItemReceived, listingType, lines);
      }
      catch (Exception ex)
      {
        HandleException(ex);
        throw;
      }

      // The remote length of 0 and offset of 0 mean no size lookup result is used, and with events
      // off no progress is reported for listings.
      DownloadStream(listCommand, true, null, 0L, null, null, listParser, 0L, false, false);
      return (string[])lines.ToArray(typeof(string));
    }

    private string QueryRemoteChecksum(FtpChecksumType type, string remotePath, int offset, long count)
    {
      string checksumCommand;
      FtpFeatures requiredFeature;

      if (remotePath == null) {
        throw new ArgumentNullException("remotePath");
      }

      if (remotePath.IndexOfAny(FileSystemPath.s_wildcardRemotePathInvalidChars) >= 0) {
        throw new ArgumentException("Illegal characters in path.", "remotePath");
      }

      if (remotePath.Length == 0) {
        throw new ArgumentException("Path cannot be empty.", "remotePath");
      }

      if (offset < 0) {
        throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
      }

      if (count < -1L) {
        throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
      }

      switch (type) {
        case FtpChecksumType.Crc:
          checksumCommand = "XCRC";
          requiredFeature = FtpFeatures.XcrcChecksum;
          break;

        case FtpChecksumType.MD5:
          requiredFeature = FtpFeatures.Xmd5Hash;
          checksumCommand = "XMD5";
          break;

        case FtpChecksumType.SHA1:
          requiredFeature = FtpFeatures.Xsha1Hash;
          checksumCommand = "XSHA1";
          break;

        default:
          throw new ArgumentOutOfRangeException("type", type, "Argument is out of range of valid values.");
      }

      AcquireLock();

      try {
        EnsureConnected();

        // The command is sent only when the feature bit is set in both masks; otherwise the
        // operation fails as unsupported without contacting the server.
        if ((serverFeatures & enabledFeatures & requiredFeature) != 0) {
          // A path containing spaces is quoted so the server does not split it into separate
          // arguments.
          if (remotePath.IndexOf(' ') >= 0) {
            remotePath = "\"" + remotePath + "\"";
          }

          if (count > -1L) {
            long end;

            // The range end is offset plus count. For example, offset 100 and count 50 give end
            // 150, while a Gene6 server is sent 50 because it expects a length in that position.
            end = count + offset;
            if (detectedServerType == FtpServerType.Gene6) {
              end = count;
            }

            WriteCommand(String.Format("{0} {1} {2} {3}", checksumCommand, remotePath, offset, end));
          } else {
            WriteCommand(String.Format("{0} {1}", checksumCommand, remotePath));
          }

          var response = ReadResponse(2);
          // The reply is lowercased with the invariant culture so it compares equal to the locally
          // computed hex checksum.
          return response.Description.ToLower(CultureInfo.InvariantCulture);
        }

        throw new FtpException("The requested operation is not supported.", FtpExceptionStatus.OperationFailed);
      } catch(Exception ex) {
        HandleException(ex);

        throw;
      } finally {
        ReleaseLock();
      }
    }

    private SocketException TestConnection()
    {
      AcquireLock();

      try {
        EnsureConnected();

        global::BaseSocket connection = controlClient.CoreSocket;
        if (!(connection is global::TcpSocket)) {
          if (connection.GetState() != global::SocketStatus.Connected) {
            // For connections other than the socket-backed type, any state other than the expected
            // one is reported as a connection reset (10054) rather than thrown.
            return new SocketException(10054);
          }
          return null;
        }

        // The socket's blocking mode is saved first so that the success path can put it back after
        // the probe.
        Socket socket = ((global::TcpSocket)connection).UnderlyingSocket;
        bool wasBlocking = socket.Blocking;
        try {
          socket.Blocking = false;
          // A zero-byte non-blocking send probes the control socket without putting any data on
          // the wire. A WSAEWOULDBLOCK error (10035) still counts as a live connection; any other
          // socket error is returned to the caller.
          socket.Send(new byte[1], 0, 0, SocketFlags.None);
        } catch (SocketException socketException) {
          int errorCode = socketException.NativeErrorCode;
          // WSAEWOULDBLOCK
          if (errorCode != 10035) {
            ForceClose(global::ForceCloseReason.ControlConnectionFailed);

            return socketException;
          }
        }
        socket.Blocking = wasBlocking;

        return null;
      } catch(Exception ex) {
        HandleException(ex);

        throw;
      } finally {
        ReleaseLock();
      }
    }

    /// <summary>
    /// Synchronously writes the contents of a local file to the server over an established connection.
    /// </summary>
    /// <param name="command">The transfer command to send.</param>
    /// <param name="remotePath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the remote file.</param>
    /// <param name="localPath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the local file that should be uploaded.</param>
    /// <param name="remoteOffset">The byte position to start writing to within the file.</param>
    /// <param name="localOffset">The byte position to start reading from within the file.</param>
    /// <param name="length">The length, in bytes, to transfer. Specify a value of <c>-1</c> to transfer to the end of the file from the specified offset.</param>
    /// <param name="resume">Indicates whether this is a resume operation.</param>
    /// <returns>The result of the transfer, holding the number of bytes sent.</returns>
    internal UploadResult RootAppendFile (string command, string remotePath, string localPath, long remoteOffset, long localOffset, long length, bool resume)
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

      if (localOffset < 0L)
      {
        throw new ArgumentOutOfRangeException("localOffset", localOffset, "Argument is out of range of valid values.");
      }

      // RootAppendFile fires its own Loading and LoadComplete events, so UploadStream is called
      // with events off to avoid duplicates.
      FileSystemProgressEventArgs progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, TransferState.Loading, 0L, 0L, DiskFileSystem.Default, localPath, null, this, remotePath, null, null, localOffset, remoteOffset, length, null, false);
      OnProgress(progressArgs);
      if (progressArgs.Skip)
      {
        return new UploadResult { Response = null, BytesTransferred = -1L };
      }

      // file properties may have been modified...
      localPath = progressArgs.SourcePath;
      remotePath = progressArgs.DestinationPath;

      FileStream inStream;
      try {
        inStream = File.Open(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);
      } catch (UnauthorizedAccessException accessException) {
        // An access failure is turned into an FtpException. Other open failures, such as a missing
        // file, are passed on unchanged.
        throw new FtpException("Local path is not a file path or you do not have permission to access it.", accessException, FtpExceptionStatus.OperationFailed);
      }

      UploadResult result;
      try {
        if (localOffset > 0L) {
          inStream.Seek(localOffset, SeekOrigin.Begin);
        }

        // The resume flag is set only for the duration of this upload and cleared in finally, even
        // if the upload throws.
        if (resume) {
          skipCommandResponses = true;
        }

        // The remote path is passed both as the command argument and as the target path.
        result = UploadStream(command, remotePath, remotePath, DiskFileSystem.Default, localPath, inStream, remoteOffset, localOffset, length, false);
      } finally {
        if (resume) {
          skipCommandResponses = false;
        }
        if (inStream != null) {
          inStream.Close();
        }
      }

      // If the length was -1, the event reports the actual number of bytes sent as the total.
      progressArgs = new FileSystemProgressEventArgs(AsyncStateObject, TransferState.LoadComplete, result.BytesTransferred, 0L, DiskFileSystem.Default, localPath, null, this, remotePath, null, null, localOffset, remoteOffset, (length == -1L) ? result.BytesTransferred : length, null, false);
      OnProgress(progressArgs);

      return result;
    }

    /// <summary>
    /// Generates a checksum from the specified file.
    /// </summary>
    /// <param name="localPath">The <see cref="Quatezo.IO.FileSystem.Path">Path</see> to the local file.</param>
    /// <param name="type">The <see cref="Quatezo.FtpChecksumType">FtpChecksumType</see> that specifies the checksum type.</param>
    /// <param name="offset">The byte position to start reading from within the file.</param>
    /// <param name="length">The length, in bytes, to hash. Specify a value of <c>-1</c> to hash to the end of the file from the specified offset.</param>
    /// <returns>The hexadecimal representation of the generated checksum.</returns>
    private static string RootChecksum (FtpChecksumType type, string localPath, int offset, long length)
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

      if (offset < 0)
      {
        throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
      }

      if (length < -1L)
      {
        throw new ArgumentOutOfRangeException("count", length, "Argument is out of range of valid values.");
      }

      FileStream inStream;
      try {
        inStream = File.Open(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);
      } catch (UnauthorizedAccessException accessException) {
        throw new FtpException("Local path is not a file path or you do not have permission to access it.", accessException, FtpExceptionStatus.OperationFailed);
      }
      try {
        // The stream is positioned at the offset so the checksum covers only the bytes from there
        // on.
        if (offset > 0) {
          inStream.Seek(offset, SeekOrigin.Begin);
        }

        return RootChecksum(type, inStream, length);
      } finally {
        // The file is closed even when hashing throws.
        inStream.Close();
      }
    }

    /// <summary>
    /// Computes the hash of a stream using a hash algorithm.
    /// </summary>
    /// <param name="type">The hash algorithm which should be used to generate the checksum.</param>
    /// <param name="input">The Stream containing the data to compute the hash for.</param>
    /// <param name="count">The number of bytes to read from Stream. Enter -1 to read from the current position to the end of Stream.</param>
    /// <returns>A <see cref="String">string</see> containing the hash encoded as a hexadecimal string.</returns>
    private static string RootChecksum (FtpChecksumType type, Stream input, long count)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (count < -1L)
      {
        throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
      }

      global::Crc32Calculator crc = null;
      HashAlgorithm hashAlgorithm = null;

      switch (type)
      {
        case FtpChecksumType.Crc:
          crc = new global::Crc32Calculator();
          break;

        case FtpChecksumType.MD5:
          hashAlgorithm = MD5.Create();
          break;

        case FtpChecksumType.SHA1:
          hashAlgorithm = SHA1.Create();
          break;

        default:
          throw new ArgumentOutOfRangeException("type", type, "Argument is out of range of valid values.");
      }

      byte[] buffer = new byte[4096];
      while (true)
      {
        int bytesRead;

        if (count > -1L) {
          // When a count is given it caps each read. For example, a count of 5000 reads 4096
          // bytes, then 904, then requests 0 bytes, which ends the loop.
          bytesRead = (int)Math.Min(count, buffer.Length);
        }
        else {
          bytesRead = buffer.Length;
        }
        bytesRead = input.Read(buffer, 0, bytesRead);
        if (count > -1L) {
          count -= bytesRead;
        }

        if (type == FtpChecksumType.Crc) {
          if (bytesRead == 0) {
            buffer = new byte[4];
            // The CRC value is written most significant byte first. For example, 0x1A2B3C4D
            // becomes the bytes 1A 2B 3C 4D, which gives the hex string "1a2b3c4d".
            buffer[3] = (byte)((crc.Value) & 0xFF);
            buffer[2] = (byte)((crc.Value >> 8) & 0xFF);
            buffer[1] = (byte)((crc.Value >> 16) & 0xFF);
            buffer[0] = (byte)((crc.Value >> 24) & 0xFF);
            break;
          }

          crc.Update(buffer, 0, bytesRead);
        } else {
          if (bytesRead == 0) {
            break;
          }

          hashAlgorithm.TransformBlock(buffer, 0, bytesRead, buffer, 0);
        }
      }

      if (type != FtpChecksumType.Crc) {
        // An empty final block completes the hash so that Hash can be read; the loop has already
        // fed all the data through TransformBlock.
        hashAlgorithm.TransformFinalBlock(buffer, 0, 0);

        buffer = hashAlgorithm.Hash;
      }

      StringBuilder hex = new StringBuilder();
      for (int i = 0; i < buffer.Length; i++) {
        // The "x2" format gives two lowercase hex digits per byte, matching the lowercased server
        // reply in GetRemoteChecksum so the two strings can be compared directly.
        hex.AppendFormat(CultureInfo.InvariantCulture, "{0:x2}", buffer[i]);
      }

      return hex.ToString();
    }

    #region Internal Properties

    /// <summary>
    /// Gets the proxy server settings to be used when connecting to the FTP server.
    /// </summary>
    internal FtpProxy ProxySettings {
      get { 
        return proxySettings;
      }
    }

    internal Encoding GetCommandEncoding() {
      // When the flag is set, commands are encoded as UTF-8, overriding the configured encoding.
      if (utf8Commands) {
        return Encoding.UTF8;
      }
      return commandEncoding;
    }

    /// <summary>
    /// Gets the timeout to use when testing if SSL/TLS support is enabled in the remote FTP server.
    /// </summary>
    /// <value>The desired timeout, in milliseconds. Specify a value of <c>-1</c> to specify infinity.</value>
    internal Int32 SslTestTimeout {
      get {
        return sslTestTimeout;
      }
    }

    #endregion

    #endregion

    #region Events

    #region AppendFileCompleted

    /// <summary>
    /// Occurs after a <see cref="Quatezo.Net.Ftp.BeginAppendFile(System.IO.Stream,string)">BeginAppendFile</see> call has been completed.
    /// </summary>
    [Description("Occurs after a BeginAppendFile call has been completed.")]
    public event EventHandler<AsyncMethodCompletedEventArgs> AppendFileCompleted
    {
      add {
        // The handler is added without a lock. Delegate.Combine builds a new delegate, and
        // CompareExchange publishes it only if q is still unchanged; otherwise the loop retries
        // with the newer value.
        EventHandler<AsyncMethodCompletedEventArgs> current = q;
        EventHandler<AsyncMethodCompletedEventArgs> previous;
        do {
          previous = current;
          EventHandler<AsyncMethodCompletedEventArgs> combined = (EventHandler<AsyncMethodCompletedEventArgs>)Delegate.Combine(previous, value);
          current = Interlocked.CompareExchange(ref q, combined, previous);
        } while (current != previous);
      }
      remove {
        // Removal uses the same compare-and-retry loop, so concurrent add and remove calls do not
        // lose each other's changes.
        EventHandler<AsyncMethodCompletedEventArgs> current = q;
        EventHandler<AsyncMethodCompletedEventArgs> previous;
        do {
          previous = current;
          EventHandler<AsyncMethodCompletedEventArgs> remaining = (EventHandler<AsyncMethodCompletedEventArgs>)Delegate.Remove(previous, value);
          current = Interlocked.CompareExchange(ref q, remaining, previous);
        } while (current != previous); 
      }
    }

    /// <summary>
    /// Raises the AppendFileCompleted event.
    /// </summary>
    /// <param name="asyncResult">An <see cref="System.IAsyncResult">IAsyncResult</see> that represents the result of the asynchronous operation.</param>
    protected virtual void OnAppendFileCompleted (IAsyncResult asyncResult)
    {
      // The handler is copied to a local first so a concurrent removal cannot set it to null
      // between the check and the call.
      var handler = q;
      if (handler != null) {
        if (SynchronizingObject != null)
        {
          // With a synchronizing object, the handler runs asynchronously through BeginInvoke on
          // that object's thread; otherwise it runs on the calling thread.
          SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
        }
        else
        {
          handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
        }
      }
    }


    #endregion


    #endregion
  }
}
