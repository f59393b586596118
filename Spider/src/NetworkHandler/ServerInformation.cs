/*
 * Holds three strings from the start of a server reply (host, command and recipient). They are set
 * only by the constructor, and many reply types in ServerResponses build one.
 */
namespace NetworkHandler
{
	/// <summary>
	/// Summary description for ServerInformation.
	/// </summary>
	public class ServerInformation
	{
		private string strHost;
		private string strCommand;
		private string strRecipient;

		public string Host
		{
			get { return strHost; }
		}

		public string Command
		{
			get { return strCommand; }
		}

		public string Recipient
		{
			get { return strRecipient; }
		}

		public ServerInformation(string host, string command, string recipient)
		{
			strHost = host;
			strCommand = command;
			strRecipient = recipient;
		}
	}
}
