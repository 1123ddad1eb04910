/// <summary>
/// Protection level of the data connections (PROT): A clear, B private, C not set yet.
/// </summary>
internal enum DataProtectionLevel
{
	A = 0,
	Clear = A,
	B = 1,
	Private = B,
	C = 2
}
