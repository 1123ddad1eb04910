/*
 * Wraps a stream from an Ftp session for FtpWebRequest and FtpWebResponse, and ties the session's
 * life to that stream. Read, Write and Close turn an FtpException into the WebException it yields,
 * so callers of the WebRequest API see web errors. The remaining members pass straight through to
 * the inner stream, so their exceptions are not converted. Closing the wrapper also disconnects
 * the Ftp session.
 */
using System.IO;

namespace Quatezo.Net {
    class FtpContentStream : Stream {
        private readonly Stream stream;
        private readonly Ftp ftp;
        public override int Read(byte[] buffer, int offset, int count) {
            try {
                return stream.Read(buffer, offset, count);
            } catch (FtpException ex) {
                throw ex.GetWebException();
            }
        }
        public override void Write(byte[] buffer, int offset, int count) {
            try {
                stream.Write(buffer, offset, count);
            } catch (FtpException ex) {
                throw ex.GetWebException();
            }
        }
        public override bool CanRead { get { return stream.CanRead; } }
        public override bool CanWrite { get { return stream.CanWrite; } }
        public override bool CanSeek { get { return stream.CanSeek; } }
        public override long Length { get { return stream.Length; } }
        public override long Position {
            get { return stream.Position; }
            set { stream.Position = value; }
        }

        public override void SetLength(long value) {
            stream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin) {
            return stream.Seek(offset, origin);
        }

        public override void Flush() {
            stream.Flush();
        }
        public override void Close() {
            try {
                stream.Close();
            } catch (FtpException ex) {
                throw ex.GetWebException();
            } finally {
                // Runs even when closing the inner stream throws, so the session is disconnected
                // either way.
                ftp.Disconnect();
            }
        }
        /// <summary>
        /// Neither argument is checked, so a null value fails only on first use.
        /// </summary>
        public FtpContentStream(Stream stream, Ftp ftp) {
            this.stream = stream;
            this.ftp = ftp;
        }
    }
}
