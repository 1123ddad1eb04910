/*
 * Models a SAML 2.0 ArtifactResponse that carries one embedded protocol message and exchanges it
 * over a SOAP binding. A responder builds one, sets Message and calls Send to write it into an
 * HTTP response. A requester calls SendSamlMessageReceiveAftifactResponse to post a SAML message
 * to a URL and parse the reply into this type. Status, Issuer, Signature and the shared attributes
 * are handled by StatusResponseType, and GetXml appends the carried message after them.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.Xml;
using System.Web;
using System.Xml;
using Quatezo.Diagnostics;
using Quatezo.Saml;

namespace Quatezo.Saml2 {
	public class ArtifactResponse : StatusResponseType
	{
		/// <summary>
		/// Holds the embedded message. It is imported into the target document on each GetXml call,
		/// so it may belong to any document.
		/// </summary>
		private XmlElement _message;
		
		public ArtifactResponse()
		{}

		protected override SignedXml CreateSignedXml()
		{
			if (_document == null)
			{
				XmlElement element = GetXml();
				_document = element.OwnerDocument;
			}
			return new AuthnResponseSignedXml(_document);
		}
		
		public ArtifactResponse(XmlElement xmlElement) : base(xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlException(SamlExceptionStatus.XmlIsNotAnArtifactResponse);
			}
			
			// Any child element other than Issuer, Signature, Extensions or Status is taken as the
			// message. With several such children, the last one in document order wins.
			foreach (XmlNode childNode in xmlElement.ChildNodes)
			{
				XmlElement childElement = childNode as XmlElement;
				if (childElement!=null)
				{
					if ( !(childElement.LocalName.Equals("Issuer") && childElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion")) &&
					      !(childElement.LocalName.Equals("Signature") && childElement.NamespaceURI.Equals("http://www.w3.org/2000/09/xmldsig#")) &&
					      !(childElement.LocalName.Equals("Extensions") && childElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol")) &&
					      !(childElement.LocalName.Equals("Status") && childElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol")) )
						
						_message = Tools.MakeXmlElement(childElement);
				}
			}
		}
		
		#region Static Methods
		public static bool IsValid(XmlElement xmlElement)
		{
			return
				xmlElement.LocalName.Equals("ArtifactResponse") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}
		
		public override XmlElement GetXml(XmlDocument xmlDocument)
		{
			XmlElement artifactResponseElement = xmlDocument.CreateElement("samlp", "ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol");

			UpdateXml(artifactResponseElement);

			// ImportNode makes a deep copy owned by xmlDocument and leaves the stored message
			// untouched.
			if (_message != null)
				artifactResponseElement.AppendChild(xmlDocument.ImportNode(_message, true));

			return artifactResponseElement;
		}
		
		public XmlElement Message {
			get { return _message; }
			set { _message = value; }
		}
		
		public void Send(HttpResponse httpResponse)
		{
			try
			{
				XmlElement soapMessage = SoapHelper.GetXmlElementWithinSoapEnvelope(GetXml());

				//update trace if needed
				if (XTrace.HasListeners())
					Tools.SamlTrace("SOAP response to send: " + soapMessage.OuterXml);

				httpResponse.ContentType = "text/xml";
				httpResponse.AddHeader("SOAPAction", "http://oasis-open.org/committees/security");
				// Saving the owner document writes the whole document that contains the envelope.
				// The output stream is then closed, so nothing more can be written to the response
				// after this call.
				soapMessage.OwnerDocument.Save(httpResponse.OutputStream);
				httpResponse.OutputStream.Close();
			}
			catch (Exception exception)
			{
				throw new SamlException(exception, SamlExceptionStatus.FailedToSendResponse);
			}
		}
		
		public static ArtifactResponse SendSamlMessageReceiveAftifactResponse(string destinationUrl, SignableSamlObject samlMessage)
		{
			// WebRequest.Create picks the request type from the URL scheme, so the URL must use a
			// scheme it supports.
			return SendSamlMessageReceiveAftifactResponse(WebRequest.Create(destinationUrl), samlMessage); 
		}

		public static ArtifactResponse SendSamlMessageReceiveAftifactResponse(WebRequest webRequest, SignableSamlObject samlMessage)
		{
			XmlElement element;

			// Network, HTTP and parse failures are all rethrown as
			// FailedToSendReceiveRequestResponseOverSoap. The constructor call after the try runs
			// outside it, so a reply that is not an ArtifactResponse raises
			// XmlIsNotAnArtifactResponse instead.
			try
			{
				XmlDocument soapDocument = new XmlDocument();
				soapDocument.XmlResolver = null;
				soapDocument.PreserveWhitespace = true;

				// The envelope is requested for soapDocument and then becomes that document's root
				// element.
				XmlElement soapMessage = SoapHelper.GetXmlElementWithinSoapEnvelope(
					samlMessage.GetXml(), soapDocument);

				soapDocument.AppendChild(soapMessage);

				//update trace if needed
				if (XTrace.HasListeners())
					Tools.SamlTrace("SOAP request to send: " + soapDocument.OuterXml);

				webRequest.Method = "POST";
				webRequest.ContentType = "text/xml";
				webRequest.Headers.Add("SOAPAction", "http://oasis-open.org/committees/security");

				//send request and get response
				using (Stream requestStream = webRequest.GetRequestStream())
				{
					soapDocument.Save(requestStream);
				}

				using (WebResponse webResponse = webRequest.GetResponse())
				{
					using (StreamReader responseStreamReader = new StreamReader(webResponse.GetResponseStream()))
					{
						string responseString = responseStreamReader.ReadToEnd();

						//update trace if needed
						if (XTrace.HasListeners())
							Tools.SamlTrace("Received SOAP response message: " + responseString);

						// The request document is reused for the reply. LoadXml replaces its
						// content but keeps the resolver and whitespace settings set above.
						soapDocument.LoadXml(responseString);
					}
				}

				element = SoapHelper.GetMessageFromSoapXmlElement(soapDocument.DocumentElement);

				//update trace if needed
				if (XTrace.HasListeners())
					Tools.SamlTrace("Response converted from SOAP message: {0}", element.OuterXml);
			}
			catch (Exception exception)
			{
				throw new SamlException(exception, SamlExceptionStatus.FailedToSendReceiveRequestResponseOverSoap);
			}

			return new ArtifactResponse(element);
		}
		
		#endregion
		
		public override string ToString()
		{
			return GetXml().OuterXml;
		}
	}
}
