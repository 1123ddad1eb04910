/// <summary>
/// The category of a mail transport's trace line.
/// </summary>
internal enum Quatezo_OM
{
	Info = 0
}
