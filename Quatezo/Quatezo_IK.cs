using System;

/// <summary>
/// Options of a TLS connection (<see cref="Quatezo_SJ.Quatezo_Z7A"/>).
/// </summary>
[Flags]
internal enum Quatezo_IK
{
	None = 0,
	Quatezo_TG = 1,
	Quatezo_S3 = 2,
	Resumed = 4,
	DeferTlsSessionClose = 8
}
