/// <summary>
/// How the server answers PBSZ: B a failed PBSZ is tolerated, C not known yet.
/// </summary>
internal enum ProtectionBufferSizeSupport
{
	A,
	NotSupported,
	Unknown
}
