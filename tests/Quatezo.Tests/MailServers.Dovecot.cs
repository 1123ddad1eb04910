using System.Diagnostics;
using System.IO;

namespace Quatezo.Tests
{
	public sealed partial class MailServers
	{
		// Dovecot in the foreground from a private configuration: IMAP and POP3 each on a plain port (STARTTLS, STLS) and an
		// implicit-TLS port, LMTP, and the SASL socket Postfix authenticates through. The users' passwords are stored plain,
		// so every mechanism that needs no other service works (PLAIN, LOGIN, CRAM-MD5, DIGEST-MD5, SCRAM-SHA-1/256, APOP);
		// NTLM isn't one: this Dovecot offers it only through Samba's winbind. Maildirs belong to the unprivileged user mail;
		// COMPRESS=DEFLATE comes from imap_zlib. Failed IMAP and POP3 logins are answered in half a second and not penalized
		// (auth_failure_delay; loopback is a trusted network, which also puts [XCLIENT] in the POP3 greeting).
		private Process StartDovecot()
		{
			Directory.CreateDirectory(MailDir);
			Run("chown", "mail:mail " + MailDir);
			File.WriteAllText(Path.Combine(_dir, "users"), $"{User}:{{PLAIN}}{Password}\n{User2}:{{PLAIN}}{Password2}\n");
			string config = Path.Combine(_dir, "dovecot.conf");
			File.WriteAllText(config, $@"base_dir = {_dir}/dovecot
state_dir = {_dir}/dovecot-state
log_path = {_dir}/dovecot.log
listen = {Host}
protocols = imap pop3 lmtp
ssl = yes
ssl_cert = <{CertificateFile}
ssl_key = <{_dir}/key.pem
ssl_min_protocol = TLSv1.2
disable_plaintext_auth = no
auth_mechanisms = plain login cram-md5 digest-md5 scram-sha-1 scram-sha-256 apop
auth_username_format = %Ln
auth_failure_delay = 0
login_trusted_networks = {Host}/32
first_valid_uid = 1
mail_uid = mail
mail_gid = mail
mail_location = maildir:{MailDir}/%u
mail_plugins = zlib
protocol imap {{
  mail_plugins = $mail_plugins imap_zlib
}}
passdb {{
  driver = passwd-file
  args = {_dir}/users
}}
userdb {{
  driver = static
}}
service imap-login {{
  inet_listener imap {{
    port = {ImapPort}
  }}
  inet_listener imaps {{
    port = {ImapsPort}
  }}
}}
service pop3-login {{
  inet_listener pop3 {{
    port = {Pop3Port}
  }}
  inet_listener pop3s {{
    port = {Pop3sPort}
  }}
}}
service lmtp {{
  inet_listener lmtp {{
    port = {LmtpPort}
  }}
}}
service auth {{
  unix_listener {_dir}/auth {{
    mode = 0666
  }}
}}
");
			return Start("dovecot", "-F -c " + config);
		}
	}
}
