/// <summary>
/// Per-session server capability probes (<c>Quatezo_IRI</c>, <c>Quatezo_JRI</c>, <c>Quatezo_ORI</c>): C not probed yet.
/// </summary>
internal enum Quatezo_FV
{
	A,
	B,
	Unknown
}
