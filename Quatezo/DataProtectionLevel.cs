/// <summary>
/// Protection level of the data connections (PROT): A clear, B private, C not set yet.
/// </summary>
internal enum DataProtectionLevel
{
	Clear = 0,
	Private = 1,
	Unknown = 2
}
