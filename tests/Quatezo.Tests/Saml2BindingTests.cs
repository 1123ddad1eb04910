/*
 * Tests the SAML 2.0 artifact binding end to end, plus the HTTP-Redirect query codec. Artifacts
 * are sent by redirect and by POST form through the Web helper's simulated requests and then
 * parsed back. They are then resolved by a signed ArtifactResolve sent to a one-shot HttpListener
 * started by Soap, whose handler plays the identity provider. The redirect codec's HttpBinding
 * methods are reached by reflection, and their out parameters are read back from the argument
 * array.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Quatezo.Saml;
using Quatezo.Saml.Binding;
using Quatezo.Saml2;
using Quatezo.Saml2.Binding;
using Xunit;

namespace Quatezo.Tests
{
	// HTTP-Artifact (type 0x0004, ArtifactResolve over SOAP to a loopback endpoint) and the HTTP-Redirect codec.
	public class Saml2BindingTests
	{
		private const string Acs = "https://sp.test/acs";
		private const string Success = "urn:oasis:names:tc:SAML:2.0:status:Success";

		[Fact]
		public void ArtifactGoesByRedirectAndPostAndResolvesOverSoap()
		{
			var messages = new Dictionary<string, Response>();
			// Endpoint index 0x0001, a source ID derived from the identity provider's entity ID,
			// and a new message handle.
			var artifact = new Saml2ArtifactType0004(new byte[] { 0, 1 }, SamlArtifact.GetSourceId("https://idp.test"), SamlArtifact.GetHandle());
			var message = new Response { Issuer = new Issuer("https://idp.test"), Status = new Status(Success, null) };
			// Messages are keyed by the Base64 of the artifact's message handle, the same key the
			// SOAP handler derives from the artifact it receives.
			messages[Convert.ToBase64String(artifact.MessageHandle)] = message;

			Web idp = Web.Get(Saml2ProtocolTests.Idp);
			// The redirect location is replayed as a GET request, and the artifact and relay state
			// are read from its query string.
			artifact.Redirect(idp.Context.Response, Acs, "relay-1");
			Saml2ArtifactType0004 byRedirect = Saml2ArtifactType0004.CreateFromHttpArtifactQueryString(Web.Get(idp.Context.Response.RedirectLocation).Context.Request);
			// ToString gives the Base64 artifact, so equal strings mean equal bytes.
			Assert.Equal(artifact.ToString(), byRedirect.ToString());
			Assert.Equal("relay-1", byRedirect.RelayState);

			// A new Web context for the POST form, separate from the one that holds the redirect.
			idp = Web.Get(Saml2ProtocolTests.Idp);
			artifact.SendPostForm(idp.Context.Response, Acs, "relay-2");
			// The HTML form written to the response is posted again as a form request, and the
			// artifact is read from its fields.
			Saml2ArtifactType0004 byPost = Saml2ArtifactType0004.CreateFromHttpArtifactHttpForm(Web.PostForm(idp.Output()).Context.Request);
			Assert.Equal(artifact.ToString(), byPost.ToString());
			Assert.Equal("relay-2", byPost.RelayState);
			Assert.Equal(new byte[] { 0, 1 }, byPost.EndpointIndex);

			var resolve = new ArtifactResolve { Issuer = new Issuer("https://sp.test"), Artifact = new Artifact(byPost.ToString()) };
			// Signed so that the handler's Validate against the public test certificate passes.
			resolve.Sign(TestCertificate.Private);
			ArtifactResponse answer = Soap(request =>
			{
				ArtifactResolve received = ArtifactResolve.Create(request);
				// The handler decodes the artifact carried in the resolve to recover its message
				// handle.
				Saml2ArtifactType0004 asked = Saml2ArtifactType0004.Parse(Convert.FromBase64String(received.Artifact.Value));
				var response = new ArtifactResponse { InResponseTo = received.Id, Issuer = new Issuer("https://idp.test") };
				// A message is returned only when the resolve's signature checks and the handle is
				// known; otherwise the status is Requester and no message is attached.
				bool known = received.Validate(TestCertificate.Public) && messages.ContainsKey(Convert.ToBase64String(asked.MessageHandle));
				response.Status = new Status(known ? Success : "urn:oasis:names:tc:SAML:2.0:status:Requester", null);
				response.Message = known ? messages[Convert.ToBase64String(asked.MessageHandle)].GetXml() : null;
				response.Sign(TestCertificate.Private);
				return response;
			}, endpoint => ArtifactResponse.SendSamlMessageReceiveAftifactResponse(endpoint, resolve));

			Assert.True(answer.IsSuccess());
			// InResponseTo must echo the id of the resolve that was sent.
			Assert.Equal(resolve.Id, answer.InResponseTo);
			Assert.True(answer.Validate(TestCertificate.Public));
			// The resolved message is the stored Response, matched by its id.
			Assert.Equal(message.Id, new Response(answer.Message).Id);
		}

		// The endpoint answers with a SOAP fault, or not with an ArtifactResponse: the sender gets a SamlException.
		[Fact]
		public void SoapFaultOrForeignAnswerIsASamlException()
		{
			var resolve = new ArtifactResolve { Issuer = new Issuer("https://sp.test"), Artifact = new Artifact(new Saml2ArtifactType0004(SamlArtifact.GetSourceId("i"), SamlArtifact.GetHandle()).ToString()) };
			// A null handler makes Soap answer with a SOAP fault.
			Assert.Throws<SamlException>(() => Soap(null, endpoint => ArtifactResponse.SendSamlMessageReceiveAftifactResponse(endpoint, resolve)));
			// Here the endpoint returns an AuthnRequest in the envelope instead of an
			// ArtifactResponse.
			Assert.Throws<SamlException>(() => Soap(request => Saml2ProtocolTests.NewAuthnRequest(), endpoint => ArtifactResponse.SendSamlMessageReceiveAftifactResponse(endpoint, resolve)));
		}

		// Only 44-byte artifacts of type 0x0004 parse.
		[Fact]
		public void ArtifactParsingChecksTypeCodeAndLength()
		{
			// Endpoint index 0x0002 in a 44-byte artifact: 2 bytes of type code, 2 of index, 20 of
			// source ID and 20 of message handle.
			var artifact = new Saml2ArtifactType0004(new byte[] { 0, 2 }, SamlArtifact.GetSourceId("https://idp.test"), SamlArtifact.GetHandle());
			byte[] bytes = Convert.FromBase64String(artifact.ToString());
			Assert.Equal(44, bytes.Length);
			Assert.Equal(artifact.ToString(), Saml2ArtifactType0004.Parse(bytes).ToString());
			// The string constructor parses the same Base64 form and gives the same source ID.
			Assert.Equal(artifact.SourceId, new Saml2ArtifactType0004(artifact.ToString()).SourceId);

			// Byte 1 is the low byte of the type code, which turns 0x0004 into 0x0005.
			bytes[1] = 5;
			// Parse rejects with ArgumentException, while the string constructor throws
			// SamlException and IsValid returns false.
			Assert.Throws<ArgumentException>(() => Saml2ArtifactType0004.Parse(bytes));
			Assert.Throws<SamlException>(() => new Saml2ArtifactType0004(Convert.ToBase64String(bytes)));
			Assert.False(Saml2ArtifactType0004.IsValid(Convert.ToBase64String(bytes)));
			// 43 bytes is one short of the fixed length.
			Assert.Throws<ArgumentException>(() => Saml2ArtifactType0004.Parse(bytes.Take(43).ToArray()));
			Assert.Throws<SamlException>(() => new Saml2ArtifactType0004(Convert.ToBase64String(bytes.Take(43).ToArray())));
			// A query string with only RelayState and no artifact also fails.
			Assert.Throws<SamlException>(() => Saml2ArtifactType0004.CreateFromHttpArtifactQueryString(Web.Get(Acs + "?RelayState=x").Context.Request));
		}

		[Fact]
		public void RedirectMessageIsSignedParsedAndVerifiedAndAChangedQueryFails()
		{
			Type binding = typeof(SamlObject).Assembly.GetType("HttpBinding");
			XmlElement message = Saml2ProtocolTests.NewAuthnRequest().GetXml();
			// The arguments are the parameter name, the message, the relay state, the test private
			// key and null; the resulting parameters include SigAlg and Signature.
			var parameters = (NameValueCollection)binding.GetMethod("CreateQueryParameters").Invoke(null, new object[] { "SAMLRequest", message, "relay-1", TestCertificate.Private.PrivateKey, null });
			Assert.Equal("http://www.w3.org/2000/09/xmldsig#rsa-sha1", parameters["SigAlg"]);
			// Rebuilds the query string with each value percent-escaped.
			string url = Saml2ProtocolTests.Idp + "?" + string.Join("&", parameters.AllKeys.Select(key => key + "=" + Uri.EscapeDataString(parameters[key])));

			// Slots three to five are out parameters: after Invoke they hold the relay state,
			// signature algorithm and signature read from the URL.
			object[] arguments = { url, "SAMLRequest", TestCertificate.Public.PublicKey.Key, null, null, null };
			var parsed = (XmlElement)binding.GetMethod("ParseQueryString").Invoke(null, arguments);
			Assert.Equal(message.OuterXml, parsed.OuterXml);
			Assert.Equal(new object[] { "relay-1", parameters["SigAlg"], parameters["Signature"] }, arguments.Skip(3));

			// Changing RelayState after signing breaks the signature over the query.
			arguments[0] = url.Replace("relay-1", "relay-2");
			// Reflection wraps the thrown SamlException in a TargetInvocationException.
			var error = Assert.Throws<TargetInvocationException>(() => binding.GetMethod("ParseQueryString").Invoke(null, arguments));
			Assert.IsType<SamlException>(error.InnerException);
		}

		// Runs one SOAP exchange against an HttpListener on a free loopback port; the answer comes from the System.Web
		// request built from what was posted (a SOAP fault when answer is null).
		private static T Soap<T>(Func<System.Web.HttpRequest, SignableSamlObject> answer, Func<string, T> send)
		{
			// Binding to port 0 lets the system pick a free port, which is released at once so
			// HttpListener can take it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string endpoint = "http://" + IPAddress.Loopback + ":" + ((IPEndPoint)probe.LocalEndpoint).Port + "/soap/";
			probe.Stop();
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(endpoint);
				listener.Start();
				Task server = Task.Run(() =>
				{
					// Handles exactly one request, the one made by the send call on the test
					// thread.
					HttpListenerContext context = listener.GetContext();
					string body = new StreamReader(context.Request.InputStream).ReadToEnd();
					// The posted body is replayed as a System.Web request so the handler can use
					// the library's request-based Create methods.
					Web web = Web.Post(endpoint, context.Request.ContentType, body);
					SignableSamlObject answered;
					try
					{
						answered = answer?.Invoke(web.Context.Request);
					}
					catch
					{
						// When the handler throws, the pending request still gets a 500 answer,
						// and the exception surfaces through server.Wait.
						context.Response.StatusCode = 500;
						context.Response.Close();
						throw;
					}
					string reply = "<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body>"
						+ (answered == null ? "<s:Fault><faultcode>s:Server</faultcode><faultstring>no</faultstring></s:Fault>" : answered.GetXml().OuterXml) + "</s:Body></s:Envelope>";
					// An ArtifactResponse is written by its own Send, and that output replaces the
					// hand-built envelope.
					if (answered is ArtifactResponse artifactResponse)
					{
						artifactResponse.Send(web.Context.Response);
						reply = web.Output();
					}
					byte[] bytes = Encoding.UTF8.GetBytes(reply);
					context.Response.ContentType = "text/xml";
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				});
				// If send throws, server.Wait is skipped and that exception reaches the caller.
				T result = send(endpoint);
				server.Wait();
				return result;
			}
		}
	}
}
