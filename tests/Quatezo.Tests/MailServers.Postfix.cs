using System;
using System.Diagnostics;
using System.IO;

namespace Quatezo.Tests
{
	public sealed partial class MailServers
	{
		// Postfix's master in the foreground from a private configuration directory: smtpd with STARTTLS on one port and
		// implicit TLS on another, AUTH through Dovecot's socket, VRFY and ETRN. The two users' addresses are its virtual
		// mailboxes, delivered by LMTP into Dovecot; any other recipient is refused at RCPT, so no mail leaves. Dovecot
		// penalizes failed AUTH through Postfix: the next AUTH after one waits a few seconds.
		private Process StartPostfix()
		{
			string config = Directory.CreateDirectory(Path.Combine(_dir, "postfix")).FullName;
			string queue = Directory.CreateDirectory(Path.Combine(_dir, "postfix-queue")).FullName;
			File.WriteAllText(Path.Combine(config, "recipients"), $"{Address(User)} ok\n{Address(User2)} ok\n");
			File.WriteAllText(Path.Combine(config, "main.cf"), $@"compatibility_level = 3.6
queue_directory = {queue}
data_directory = {_dir}/postfix-data
maillog_file = {_dir}/postfix.log
maillog_file_prefixes = {_dir}
myhostname = mail.{Domain}
myorigin = {Domain}
mydestination =
inet_interfaces = {Host}
inet_protocols = ipv4
mynetworks = {Host}/32
alias_maps =
alias_database =
virtual_mailbox_domains = {Domain}
virtual_mailbox_maps = texthash:{config}/recipients
virtual_transport = lmtp:inet:{Host}:{LmtpPort}
default_transport = error:no mail leaves the test server
fast_flush_domains = {Domain}
smtpd_tls_security_level = may
smtpd_tls_cert_file = {CertificateFile}
smtpd_tls_key_file = {_dir}/key.pem
smtpd_sasl_auth_enable = yes
smtpd_sasl_type = dovecot
smtpd_sasl_path = {_dir}/auth
");
			File.WriteAllText(Path.Combine(config, "master.cf"), $@"{Host}:{SmtpPort} inet n - n - - smtpd
{Host}:{SmtpsPort} inet n - n - - smtpd -o smtpd_tls_wrappermode=yes
cleanup unix n - n - 0 cleanup
qmgr unix n - n 300 1 qmgr
tlsmgr unix - - n 1000? 1 tlsmgr
rewrite unix - - n - - trivial-rewrite
bounce unix - - n - 0 bounce
defer unix - - n - 0 bounce
trace unix - - n - 0 bounce
flush unix n - n 1000? 0 flush
proxymap unix - - n - - proxymap
error unix - - n - - error
retry unix - - n - - error
lmtp unix - - n - - lmtp
anvil unix - - n - 1 anvil
scache unix - - n - 1 scache
postlog unix-dgram n - n - 1 postlogd
");
			// Postfix waits while a file it reads is less than a second old. "postfix check" makes the queue's folders; the
			// master runs in the foreground as the process Dispose stops.
			foreach (string file in Directory.GetFiles(config))
				File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(-1));
			Run("postfix", $"-c {config} check");
			return Start("/usr/lib/postfix/sbin/master", $"-c {config} -s");
		}
	}
}
