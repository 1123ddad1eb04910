using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace Quatezo.Saml.Binding
{
    /// <summary>
    /// An HTML page whose form posts its hidden fields to the receiver as soon as the browser loads it
    /// (SAML HTTP-POST binding). Callers set Url, Add fields and Write it.
    /// </summary>
    internal class HtmlPost
    {
        private readonly NameValueCollection _parameters = new NameValueCollection();
        private string _receiverUrl;

        public string ReceiverUrl
        {
            get { return _receiverUrl; }
            set { _receiverUrl = value; }
        }

        public string Url { set { ReceiverUrl = value; } }

        public void AddParameter(string name, string value)
        {
            _parameters.Add(name, value);
        }

        public void Add(string name, string value) { AddParameter(name, value); }

        /// <summary>
        /// Writes the page in UTF-8; the stream stays open.
        /// </summary>
        public void Send(Stream outputStream)
        {
            byte[] page = Encoding.UTF8.GetBytes(ToString());
            outputStream.Write(page, 0, page.Length);
            outputStream.Flush();
        }

        public void Write(Stream outputStream) { Send(outputStream); }

        public override string ToString()
        {
            StringBuilder page = new StringBuilder();
            page.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/></head>");
            page.Append("<body onload=\"document.forms[0].submit()\">");
            page.AppendFormat("<form method=\"post\" action=\"{0}\">", SamlUtility.EncodeHtml(_receiverUrl));
            foreach (string name in _parameters.Keys)
            {
                page.AppendFormat("<input type=\"hidden\" name=\"{0}\" value=\"{1}\"/>", SamlUtility.EncodeHtml(name), SamlUtility.EncodeHtml(_parameters[name]));
            }
            page.Append("<noscript><input type=\"submit\" value=\"Continue\"/></noscript></form></body></html>");
            return page.ToString();
        }
    }
}
