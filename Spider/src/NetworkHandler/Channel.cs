/*
 * Holds one channel's name, network, title, creation time, host information and user list. Setting
 * the title, creation time or host information raises OnChannelUpdate with the channel itself,
 * while the constructors set fields directly and raise nothing.
 */
using System;

namespace NetworkHandler
{
	public class Channel		
	{
		private System.String strName;
		public System.String Name
		{
			get
			{
				return strName;
			}			
		}
		private UserInformation hostInfo;
		public UserInformation HostInformation
		{
			get
			{
				return hostInfo;
			}
			set
			{
				hostInfo = value;

				// Raised on every set, even when the new value equals the old one.
				if(this.OnChannelUpdate != null)
					this.OnChannelUpdate(this);
			}
		}
		private System.String strCreationTime = "";
		public System.String CreationTime
		{
			get
			{
				return strCreationTime;
			}
			set
			{
				strCreationTime = value;

				if(this.OnChannelUpdate != null)
					this.OnChannelUpdate(this);
			}
		}
		private System.String strTitle = "";
		public System.String Title
		{
			get
			{
				return strTitle;
			}
			set
			{
				strTitle = value;

				if(this.OnChannelUpdate != null)
					this.OnChannelUpdate(this);
			}
		}
		private string strNetwork;
		/// <summary>
		/// Has only a private getter, so the network passed to the constructor cannot be read from
		/// outside this class.
		/// </summary>
		private System.String Network
		{
			get{return strNetwork;}
		}
		private UserCollection users;
		public UserCollection Users
		{
			get
			{
				return users;
			}
		}

		public event ChannelUpdateEventHandler OnChannelUpdate;

		/// <summary>
		/// This overload leaves Title as "".
		/// </summary>
		public Channel(string name, string network)
		{
			this.strNetwork = network;
			this.strName = name;
			this.hostInfo = new UserInformation();
			this.users = new UserCollection();
		}

		public Channel(string name, string network, string title)
		{
			this.strNetwork = network;
			this.strName = name;
			this.strTitle = title;
			this.hostInfo = new UserInformation();
			this.users = new UserCollection();
		}
	}
}
