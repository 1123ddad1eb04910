#pragma warning disable 1591

using System;
using System.Configuration;
using System.Net.Configuration;
using SmtpDeliveryMethod = System.Net.Mail.SmtpDeliveryMethod;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// Defines the options for SMTP sending.
	/// </summary>
	public class SmtpSendOptions
	{
		/// <summary>
		/// Guards the lazy creation of the shared Default instance.
		/// </summary>
		private static readonly object SyncRoot = new object();
		/// <summary>
		/// Set only on the Default instance. Every setter that calls CheckModifiable then throws
		/// InvalidOperationException.
		/// </summary>
		private bool readOnly;

		/// <summary>
		/// Gets or sets the SMTP server host name.
		/// </summary>
		public string ServerName
		{
			get { return serverName; }
			set
				{
					CheckModifiable();
					serverName = value;
				}
		}

		private string serverName;

		/// <summary>
		/// Gets or sets the SMTP server port number. The default is 25.
		/// </summary>
		public int ServerPort
		{
			get { return serverPort; }
			set
				{
					// Valid ports are 1 to 65535. The range is checked first, so a bad value
					// throws ArgumentOutOfRangeException even on the read-only Default instance.
					if (value <= 0 || value > 65535)
						throw new ArgumentOutOfRangeException("value", value, "Port is out of range of valid values.");
					CheckModifiable();
					serverPort = value;
				}
		}

		private int serverPort = 25; // Default SMTP.

		/// <summary>
		/// Gets the name of the user who is authenticated on the remote SMTP server.
		/// </summary>
		public string UserName
		{
			get { return userName; }
			set
				{
					CheckModifiable();
					userName = value;
				}
		}

		private string userName;

		/// <summary>
		/// Gets the password of the user who is authenticated on the remote SMTP server.
		/// </summary>
		public string Password
		{
			get { return password; }
			set
				{
					CheckModifiable();
					password = value;
				}
		}

		private string password;

		/// <summary>
		/// Gets or set a boolean value indicating whether the network credentials of the currently authenticated user are used to authenticate on the remote SMTP server.
		/// </summary>
		public bool UseDefaultCredentials
		{
			get { return useDefaultCredentials; }
			set
				{
					CheckModifiable();
					useDefaultCredentials = value;
				}
		}

		private bool useDefaultCredentials;

		/// <summary>
		/// Gets or sets the proxy to be used when making a connection through an intermediate host. The default is <LK d="CWB">null</LK>.
		/// </summary>
		public WebProxyEx Proxy
		{
			get { return proxy; }
			set
				{
					CheckModifiable();
					proxy = value;
				}
		}

		private WebProxyEx proxy;

		/// <summary>
		/// Specifies the authentication method for SMTP authentication. 
		/// The default value is the <LK d="EBB">GuessAuthentificationMethod</LK> method.
		/// </summary>
		public MailClientAuthenticationMethod AuthenticationMethod
		{
			get { return authenticationMethod; }
			set
				{
					CheckModifiable();
					authenticationMethod = value;
				}
		}

		private MailClientAuthenticationMethod authenticationMethod;

		/// <summary>
		/// Gets or sets a boolean value indicating whether messages are stored in the local IIS pickup directory.
		/// </summary>
		public bool UseIisPickupDirectory
		{
			get { return useIisPickupDirectory; }
			set
				{
					CheckModifiable();
					useIisPickupDirectory = value;
				}
		}

		private bool useIisPickupDirectory;

		/// <summary>
		/// Gets or sets the SMTP pickup directory.
		/// </summary>
		public string PickupDirectoryPath
		{
			get { return pickupDirectoryPath; }
			set
				{
					CheckModifiable();
					pickupDirectoryPath = value;
				}
		}

		private string pickupDirectoryPath;

		/// <summary>
		/// Determines whether the client accepts empty sender e-mail addresses.
		/// The default value is <LK d="CWB">false</LK>.
		/// </summary>
		public bool AllowNullSender
		{
			// Each flag property sets or clears only its own bit in SendFlags and leaves the other
			// bits as they are.
			get { return (SendFlags & SmtpSendFlags.AllowNullSender) != 0; }
			set
				{
					if (value) SendFlags |= SmtpSendFlags.AllowNullSender;
					else SendFlags &= ~SmtpSendFlags.AllowNullSender;
				}
		}

		/// <summary>
		/// Determines whether the client sends a complete message in one operation.
		/// The default value is <LK d="CWB">false</LK>.
		/// </summary>
		public bool SendWithNoBuffer
		{
			get { return (SendFlags & SmtpSendFlags.SendWithNoBuffer) != 0; }
			set
				{
					if (value) SendFlags |= SmtpSendFlags.SendWithNoBuffer;
					else SendFlags &= ~SmtpSendFlags.SendWithNoBuffer;
				}
		}

		internal SmtpSendFlags SendFlags;

		/// <summary>
		/// Gets or sets the e-mail address which will be shown on From field during sending.
		/// If this parameter is set, the sender address specified in message will not be used.
		/// </summary>
		/// <remarks>
		/// This paremeter is useful for hosting providers. See <LK d="ONB">From</LK>.
		/// </remarks>
		public string From
		{
			get { return from; }
			set
				{
					CheckModifiable();
					from = value;
				}
		}

		private string from;

		/// <summary>
		/// Gets or sets security mode of SMTP client during sending.
		/// </summary>
		public SecurityMode Security
		{
			get { return security; }
			set
				{
					CheckModifiable();
					security = value;
				}
		}

		private SecurityMode security;

		private static SmtpSendOptions defaultInstance;

		/// <summary>
		/// Gets the default instance of <see cref="SmtpClient"/> options.
		/// </summary>
		/// <remarks>
		/// The default instance is thread-safe and it cannot be modified directly, for more information <LK d="DWB">see immutability</LK>.
		/// </remarks>
		public static SmtpSendOptions Default
		{
			get
				{
					lock (SyncRoot) {
						// If loading the configuration throws, defaultInstance stays null and the
						// next read of Default tries again.
						if (defaultInstance == null) {
							defaultInstance = new SmtpSendOptions(true);
							// Marked read-only only after the constructor returns.
							// LoadFromConfigFile writes the fields directly, so it does not pass
							// through CheckModifiable.
							defaultInstance.readOnly = true;
						}
					}

					return defaultInstance;
				}
		}


		void CheckModifiable()
		{
			if (readOnly)
				throw new InvalidOperationException("Cannot modify default SmtpSendOptions.");
		}

		/// <summary>
		/// Does not read the configuration file. The port starts at 25 and everything else is
		/// unset.
		/// </summary>
		public SmtpSendOptions() : this(false)
		{
		}

		public SmtpSendOptions(bool loadFromConfigFile)
		{
			if (loadFromConfigFile)
				LoadFromConfigFile();
		}

		/// <summary>
		/// Throws InvalidOperationException when the smtp section is missing or its delivery method
		/// is unknown.
		/// </summary>
		void LoadFromConfigFile()
		{
			var section = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
			if (section == null)
				throw new InvalidOperationException("Application configuration file does not contain the 'system.net/mailSettings/smtp' section.");

			// The network values are copied only when the element is actually written in the file.
			// Otherwise the defaults, such as port 25, are kept.
			if (section.Network != null && section.Network.ElementInformation.IsPresent) {
				serverName = section.Network.Host;
				serverPort = section.Network.Port;
				userName = section.Network.UserName;
				password = section.Network.Password;
				useDefaultCredentials = section.Network.DefaultCredentials;
			}

			// Both pickup-directory methods set this flag. The path is read only for
			// SpecifiedPickupDirectory, so with PickupDirectoryFromIis it stays null.
			useIisPickupDirectory = IsPickupDirectoryDelivery(section.DeliveryMethod);
			if (section.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory && section.SpecifiedPickupDirectory != null)
				pickupDirectoryPath = section.SpecifiedPickupDirectory.PickupDirectoryLocation;

			from = section.From;
		}

		static bool IsPickupDirectoryDelivery(SmtpDeliveryMethod deliveryMethod)
		{
			switch (deliveryMethod) {
				case SmtpDeliveryMethod.Network: return false;
				case SmtpDeliveryMethod.PickupDirectoryFromIis: return true;
				case SmtpDeliveryMethod.SpecifiedPickupDirectory: return true;
				default: throw new InvalidOperationException("Application configuration file contains an unknown deliveryMethod within the 'system.net/mailSettings/smtp' section.");
			}
		}
	}
}
