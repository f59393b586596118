using System;

namespace NetworkHandler
{
	/// <summary>
	/// Summary description for Notice.
	/// </summary>
	public class Notice
	{
		#region Member Vairiables
		/// <summary>
		/// Immutable after construction; all values come from the constructor and no setters exist.
		/// </summary>
		private string strMessage;
		private string strSender;
		private string strNetwork;
		private DateTime dtTime;

		public string Message
		{
			get { return strMessage; }
		}

		public string Sender
		{
			get { return strSender; }
		}

		public string Network
		{
			get { return strNetwork; }
		}

		/// <summary>
		/// Time is whatever the caller passed in, not the moment the object was created.
		/// </summary>
		public DateTime Time
		{
			get { return dtTime; }
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Entry into a notice collection
		/// </summary>
		/// <param name="nick">The sender</param>
		/// <param name="network">The network</param>
		/// <param name="message">The message</param>
		/// <param name="time">Time of message</param>
		public Notice(string nick, string network, string message, DateTime time)
		{
			strMessage = message;
			strSender = nick;
			strNetwork = network;
			dtTime = time;
		}
		#endregion

	}
}
