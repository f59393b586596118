/*
 * Holds one channel entry: a channel name, a key string and an auto-join flag, all set by the
 * constructor and changeable later through plain read-write properties that check nothing.
 */
namespace NetworkHandler
{
	/// <summary>
	/// Summary description for ChannelInfo.
	/// </summary>
	public class ChannelInfo
	{
		protected string strChannel;
		protected string strKey;
		protected bool bAutoJoin;

		#region "Properties"

		public string Channel
		{
			get { return strChannel; }
			set { strChannel = value; }
		}

		public string Key
		{
			get { return strKey; }
			set { strKey = value; }
		}

		public bool AutoJoin
		{
			get { return bAutoJoin; }
			set { bAutoJoin = value; }
		}
		#endregion


		public ChannelInfo(string channel, string key, bool autojoin)
		{
			strChannel = channel;
			strKey = key;
			bAutoJoin = autojoin;
		}
	}
}
