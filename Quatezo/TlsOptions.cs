using System;

/// <summary>
/// Options of a TLS connection (<see cref="TlsParameters.Options"/>).
/// </summary>
[Flags]
internal enum TlsOptions
{
	None = 0,
	Quatezo_TG = 1,
	Quatezo_S3 = 2,
	Resumed = 4,
	DeferTlsSessionClose = 8
}
