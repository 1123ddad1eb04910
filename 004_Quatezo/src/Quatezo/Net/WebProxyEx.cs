namespace Quatezo.Net
{
	/// <summary>
	/// Makes the sockets a client connects with; with no proxy server set, a direct connection.
	/// </summary>
	public class WebProxyEx : Quatezo_X
	{
		Quatezo_Y Quatezo_X.Quatezo_RNC()
		{
			return new Quatezo_MA();
		}
	}
}
