/*
 * Holds the result of a request: a stream, the request URI and a fixed content type. FtpWebRequest
 * builds it around an FtpContentStream for downloads, or around an empty stream for POST. Closing
 * the response closes that stream.
 */
using System;
using System.Net;
using System.IO;

namespace Quatezo.Net {
    public class FtpWebResponse : WebResponse {
        /// <summary>
        /// Added as the only header in the constructor.
        /// </summary>
        private const string contentType = "binary/octet-stream";
        private WebHeaderCollection headers;
        private Uri uri;
        private Stream stream;
        internal FtpWebResponse(Stream stream, Uri uri) {
            headers = new WebHeaderCollection();
            headers.Add("Content-type", contentType);
            this.uri = uri;
            this.stream = stream;
        }
        public override long ContentLength {
            get { throw new NotSupportedException(string.Format("FtpWebRequest does not support {0}.", "ContentLength")); }
        }
        public override string ContentType {
            get { return contentType; }
        }
        public override WebHeaderCollection Headers {
            get { return headers; }
        }
        public override Uri ResponseUri {
            get { return uri; }
        }
        public override Stream GetResponseStream() {
            // Returns the same stream on every call, so reading it from two places shares its
            // position.
            return stream;
        }

        public override void Close() {
            // When the stream is an FtpContentStream, this also disconnects its session.
            stream.Close();
        }
    }
}
