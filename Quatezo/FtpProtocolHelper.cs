using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Quatezo.Net;

/// <summary>
/// Builds and reads the FTP command arguments and replies that carry addresses, paths, times and names.
/// </summary>
internal static class FtpProtocolHelper
{
	/// <summary>The PORT (IPv4) or EPRT command announcing a local end point.</summary>
	public static string FormatPortCommand(IPEndPoint endPoint)
	{
		if (endPoint.AddressFamily != AddressFamily.InterNetwork)
			return string.Format(CultureInfo.InvariantCulture, "EPRT |2|{0}|{1}|", endPoint.Address, endPoint.Port);
		byte[] address = endPoint.Address.GetAddressBytes();
		return string.Format(CultureInfo.InvariantCulture, "PORT {0},{1},{2},{3},{4},{5}", address[0], address[1], address[2], address[3], endPoint.Port >> 8, endPoint.Port & 255);
	}

	/// <summary>
	/// The end point of a PASV reply ("227 ... (h1,h2,h3,h4,p1,p2)") or of an EPSV reply ("229 ... (|||port|)",
	/// on the server's own address).
	/// </summary>
	public static IPEndPoint ParsePassiveReply(IPEndPoint server, string method, string reply)
	{
		if (method == "EPSV")
		{
			Match e = Regex.Match(reply, @"\((.)\1\1(\d+)\1\)");
			if (!e.Success || server == null)
				throw new FtpException(string.Format("Unable to parse server response to {0} command.", method), FtpExceptionStatus.InvalidResponse);
			return new IPEndPoint(server.Address, int.Parse(e.Groups[2].Value, CultureInfo.InvariantCulture));
		}
		Match m = Regex.Match(reply, @"(\d{1,3}),(\d{1,3}),(\d{1,3}),(\d{1,3}),(\d{1,3}),(\d{1,3})");
		if (!m.Success)
			throw new FtpException(string.Format("Unable to parse server response to {0} command.", method), FtpExceptionStatus.InvalidResponse);
		int[] n = new int[6];
		for (int i = 0; i < 6; i++)
			n[i] = int.Parse(m.Groups[i + 1].Value, CultureInfo.InvariantCulture);
		return new IPEndPoint(new IPAddress(new byte[] { (byte)n[0], (byte)n[1], (byte)n[2], (byte)n[3] }), n[4] * 256 + n[5]);
	}

	/// <summary>The path of a PWD reply ("257 "/a ""quoted"" b" is current"), or null.</summary>
	public static string ParseWorkingDirectory(string reply)
	{
		Match m = Regex.Match(reply ?? "", "\"((?:[^\"]|\"\")*)\"");
		return m.Success ? m.Groups[1].Value.Replace("\"\"", "\"") : null;
	}

	/// <summary>
	/// The seed of a one-time-password challenge ("331 otp-md5 499 ke1234 ext"), with its hash and count; null
	/// when the reply asks for a plain password.
	/// </summary>
	public static string ParseOneTimePasswordChallenge(FtpResponse response, out HashAlgorithm hash, out int count)
	{
		hash = null;
		count = 0;
		Match m = Regex.Match(response.Description ?? "", @"\botp-(md5|sha1) (\d+) (\S+)", RegexOptions.IgnoreCase);
		if (!m.Success)
			return null;
		hash = m.Groups[1].Value.ToLowerInvariant() == "md5" ? MD5.Create() : SHA1.Create();
		count = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
		return m.Groups[3].Value;
	}

	/// <summary>The file name a STOU reply names ("FILE: name", or the last word).</summary>
	public static string ParseUniqueFileName(string description)
	{
		Match m = Regex.Match(description ?? "", @"FILE:\s*(\S+)", RegexOptions.IgnoreCase);
		if (m.Success)
			return m.Groups[1].Value;
		string[] words = (description ?? "").Trim().TrimEnd('.').Split(' ');
		return words[words.Length - 1];
	}

	/// <summary>The system name of a SYST reply ("215 UNIX Type: L8" gives "UNIX Type: L8").</summary>
	public static string ParseSystemName(string reply)
	{
		reply = reply.TrimEnd('\r', '\n');
		return reply.Length > 4 ? reply.Substring(4) : "";
	}

	/// <summary>The fact line of an MLST reply: its indented second line.</summary>
	public static string ParseMachineListingFacts(string reply)
	{
		foreach (string line in reply.Split('\n'))
		{
			if (line.StartsWith(" ", StringComparison.Ordinal))
				return line.Trim();
		}
		throw new FtpException(string.Format("Unable to parse server response to {0} command.", "MLST"), FtpExceptionStatus.InvalidResponse);
	}

	/// <summary>The time of an MDTM reply ("213 20240102030405[.123]", UTC), as local time.</summary>
	public static DateTime ParseModificationTime(string reply)
	{
		Match m = Regex.Match(reply, @"^\d{3} (\d{14})(\.\d+)?");
		if (!m.Success)
			throw new FtpException(string.Format("Unable to parse server response to {0} command.", "MDTM"), FtpExceptionStatus.InvalidResponse);
		DateTime time = DateTime.ParseExact(m.Groups[1].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		if (m.Groups[2].Success)
			time = time.AddSeconds(double.Parse("0" + m.Groups[2].Value, CultureInfo.InvariantCulture));
		return time.ToLocalTime();
	}
}
