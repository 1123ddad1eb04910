using System;

/// <summary>
/// Options of an FTP session (<c>Ftp.sessionOptions</c>): E also ignores TLS errors during REIN, H checks the command
/// timeout during transfers too, L never puts the control connection's address in place of a private passive
/// address, ReadPendingResponses reads a waiting reply before each command, DebugInterceptStream2 uses larger
/// data socket buffers.
/// </summary>
[Flags]
internal enum FtpSessionOptions
{
	None = 0,
	IgnoreMoreTlsErrorsOnReinitialize = 1,
	CheckCommandTimeoutDuringTransfer = 2,
	KeepPrivatePassiveAddress = 4,
	ReadPendingResponses = 8,
	DebugInterceptStream2 = 16
}
