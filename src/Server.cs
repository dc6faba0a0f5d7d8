/*
 * Pairs a server's name with its address string; both start null.
 */
namespace ValnoRo
{
	public class Server
	{
		public string Name;
		public string Ip;
	}
}
