/*
 * Starts a throwaway proxy daemon for the FTP tests and tears it down afterwards. The constructor
 * picks the daemon by proxy type, writes its configuration into a fresh temporary folder, and
 * launches it bound to the loopback host and a free port. Settings gives tests a matching
 * FtpProxy, and Count searches the daemon's log. Dispose stops the process and then deletes the
 * folder, so the log has to be read before disposal.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Quatezo.Net;

namespace Quatezo.Tests
{
	// A proxy for the FTP tests, from a private configuration in a temporary folder, on 127.0.0.1 and a free port:
	// dante for SOCKS4/4A/5, tinyproxy for HTTP CONNECT (Basic credentials), proftpd's mod_proxy for the USER FTP proxy
	// (USER user@host). Stopped and removed when disposed.
	public sealed class ProxyServer : IDisposable
	{
		public const string Host = "127.0.0.1", User = "puser", Password = "ppass";
		/// <summary>
		/// Every daemon configuration below binds to Host and this port, taken once per instance
		/// from the FTP test server helper.
		/// </summary>
		public readonly int Port = FtpServer.FreePort();
		/// <summary>
		/// Each instance gets its own folder, named with a 32-hex-digit GUID, for its
		/// configuration, log and pid files, so two proxies never share files; Dispose deletes it.
		/// </summary>
		readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "proxy-" + Guid.NewGuid().ToString("N"))).FullName;
		readonly Process process;
		readonly string log;

		public ProxyServer(FtpProxyType type)
		{
			string conf = folder + "/proxy.conf";
			log = folder + "/proxy.log";
			// The User type runs proftpd with mod_proxy, HttpConnect runs tinyproxy, and every
			// other type falls through to the dante SOCKS server.
			if (type == FtpProxyType.User)
			{
				Directory.CreateDirectory(folder + "/tables");
				FtpServer.Run("chmod", "755 " + folder);
				// The proftpd configuration runs as nobody, so the tables folder is made writable
				// by every user and the folder above it readable and traversable.
				FtpServer.Run("chmod", "777 " + folder + "/tables");
				File.WriteAllText(conf,
					"ServerName proxy\nServerType standalone\nDefaultAddress " + Host + "\nSocketBindTight on\nUseIPv6 off\nPort " + Port + "\n" +
					"User nobody\nGroup nogroup\nPidFile " + folder + "/proftpd.pid\nScoreboardFile " + folder + "/scoreboard\nDelayTable none\n" +
					"WtmpLog off\nTransferLog none\nSystemLog " + folder + "/system.log\nUseReverseDNS off\n" +
					"LoadModule mod_tls.c\nLoadModule mod_proxy.c\n<Class loopback>\nFrom 127.0.0.0/8\nProxyForwardEnabled on\n</Class>\n" +
					"ProxyEngine on\nProxyLog " + log + "\nProxyTables " + folder + "/tables\nProxyRole forward\nProxyForwardMethod user@host\nProxyTLSEngine off\n");
				process = FtpServer.Start("proftpd", "-n -q -c " + conf, Host, Port);
			}
			else if (type == FtpProxyType.HttpConnect)
			{
				FtpServer.Run("chmod", "777 " + folder);
				File.WriteAllText(conf, "Port " + Port + "\nListen " + Host + "\nTimeout 60\nAllow 127.0.0.1\nLogFile \"" + log + "\"\nLogLevel Connect\nBasicAuth " + User + " " + Password + "\n");
				process = FtpServer.Start("tinyproxy", "-d -c " + conf, Host, Port);
			}
			else
			{
				File.WriteAllText(conf, "logoutput: " + log + "\ninternal: " + Host + " port = " + Port + "\nexternal: " + Host + "\nclientmethod: none\nsocksmethod: none\n" +
					"user.privileged: root\nuser.unprivileged: nobody\nclient pass {\nfrom: 127.0.0.0/8 to: 0.0.0.0/0\n}\nsocks pass {\nfrom: 127.0.0.0/8 to: 0.0.0.0/0\nlog: connect\n}\n");
				process = FtpServer.Start("danted", "-f " + conf + " -p " + folder + "/danted.pid -N 1", Host, Port);
			}
		}

		public FtpProxy Settings(FtpProxyType type, NetworkCredential credentials = null) => new FtpProxy(type, Host, Port, credentials);

		// The lines of the proxy's log that match a pattern.
		public int Count(string pattern) => Regex.Matches(File.ReadAllText(log), pattern).Count;

		public void Dispose()
		{
			// The kill is skipped when the daemon has already exited; the wait comes before the
			// recursive delete so no running process is still writing into the folder.
			if (!process.HasExited)
				FtpServer.Run("kill", process.Id.ToString());
			process.WaitForExit();
			Directory.Delete(folder, true);
		}
	}
}
