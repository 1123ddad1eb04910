/// <summary>
/// Kind of an FTP session's <c>Quatezo_OQI</c> setting; only the default is used.
/// </summary>
internal enum Quatezo_KA
{
	Quatezo_BRC
}
