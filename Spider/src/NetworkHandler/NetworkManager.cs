using System;
using System.Windows.Forms;
using System.Resources;
using System.Collections;
using System.Runtime.Serialization.Formatters.Soap;

namespace NetworkHandler
{
	/// <summary>
	/// Manages all handling of networks.
	/// </summary>
	/// <remarks>Anything beginning with 'n' is a temporary network variable.</remarks>
	public class NetworkManager
	{
		/// <summary>
		/// Pending transfer request: remembers which id a pack request to a bot on a network was
		/// given, so later bot messages can be matched back to it. Entries are looked up by
		/// network, nick and id.
		/// </summary>
		private struct TRequest
		{
			public string strNick;
			public string strNetwork;
			public int intTID;

			public TRequest(string nick, string network, int tid)
			{
				strNick = nick; strNetwork = network; intTID = tid;
			}
		}

		private NetworkCollection networks; // Networks of connected servers
		private ContainerControl owner; // a.k.a. the caller form
		private NoticeCollection notices;

		public event Network.NetworkEventHandler OnNetworkConnected;
		public event Network.NetworkEventHandler OnNetworkDisconnected;
		public event Network.NetworkEventHandler OnNetworkBytesStatusChange;
		public event Network.NetworkEventHandler OnNetworkDurationTick;
		public event Network.NetworkErrorOccuredEventHandler OnNetworkErrorOccured;
		public event Network.NetworkFServeAdMessageReceivedHandler OnFServeAdReceived;
		public event Network.NetworkXDCCAdMessageReceivedHandler OnXDCCBotAdReceived;
		public event Network.NetworkDCCFileSendMessageEventHandler OnDCCFileSendMessage;
		public event Network.NetworkXDCCFileSendNoticeEventHandler OnXDCCFileSendNotice;
		public event Network.NetworkXDCCQueueStatusEventHandler OnQueueStatusChangedNotice;
		public event Network.NetworkXDCCRemotelyQueuedNoticeEventHandler OnXDCCRemotelyQueuedNotice;
		public event Network.NetworkXDCCQueueStatusEventHandler OnXDCCAlreadyQueuedNotice;
		public event Network.NetworkXDCCQueueStatusEventHandler OnXDCCTooManyTransfersNotice;

		public event ChannelEventHandler OnChannelJoined;
		public event ChannelEventHandler OnChannelQuit;
		public event UserEventHandler OnUserJoined;
		public event UserEventHandler OnUserQuit;
		public event UserEventHandler OnUserNickChanged;
		public delegate void ServerEventHandler(ServerInfo sinfo);
		public event ServerEventHandler OnServerAdded;
		public event ServerEventHandler OnServerRemoved;
		public event ServerEventHandler OnServerUpdated;

		public event Network.NetworkDCCFileAcceptMessageEventHandler OnDCCFileAcceptMessage;
		public event Network.NetworkFServeChatMessageEventHandler OnDCCFServeChatMessage;
		public event Network.ErrorNoSuchNickEventHandler ErrorNoSuchNick;
		public event Network.ReplyWhoIsIdleEventHandler ReplyWhoIsIdle;
		public event Network.ReplyEndOfWhoIsEventHandler ReplyEndOfWhoIs;
		public event Network.ReplyWhoIsChannelsEventHandler ReplyWhoIsChannels;

		public ServerList servers;
		public event EventHandler OnNetworksCleared;
		public event NoticeEventHandler OnNoticeRecieved;
		public event NoticeEventHandler OnNoticeRemoved;
		public event EventHandler UserInformationNotValid;

		/// <summary>
		/// Returns the NetworkCollection of all connected networks.
		/// </summary>
		/// <returns>An object of type 'NetworkCollection'.</returns>
		public NetworkCollection Networks { get { return networks; } }

		/// <summary>
		/// Networks that have started connecting or are reconnecting but have not yet reported a
		/// connection. A network moves from here into 'networks' only when its connected event
		/// arrives, so a name is in at most one of the two collections once connected.
		/// </summary>
		private NetworkCollection tmpnetworks = null;

		private string strDefaultNick; // default nick
		private string[] strOtherNicks; // other nicks
		private string strEmail; // user email
		private string strRealName; // user real name
		private bool bTryOtherNicks = true; // try other nicks

		public string DefaultNick
		{
			get
			{
				return strDefaultNick;
			}
			set
			{
				if (strDefaultNick != value)
					strDefaultNick = value;
			}
		}

		public string[] OtherNicks
		{
			get
			{
				return strOtherNicks;
			}
			set
			{
				if (strOtherNicks != value)
					strOtherNicks = value;
			}
		}

		public string Email
		{
			get
			{
				return strEmail;
			}
			set
			{
				if (strEmail != value)
					strEmail = value;
			}
		}

		public string RealName
		{
			get
			{
				return strRealName;
			}
			set
			{
				if (strRealName != value)
					strRealName = value;
			}
		}

		public bool TryOtherNicks
		{
			get
			{
				return bTryOtherNicks;
			}
			set
			{
				if (bTryOtherNicks != value)
					bTryOtherNicks = value;
			}
		}

		private string strCurrentNotificationNetwork = null; // Current connected network.

		public NetworkManager(ContainerControl cc)
		{
			owner = cc;

			// The pending collection must exist before any ConnectNetwork call, since every
			// connect checks and adds to it.
			tmpnetworks = new NetworkCollection();
			notices = new NoticeCollection();
			notices.OnNoticeAdded += new NoticeEventHandler(notices_OnNoticeAdded);
			notices.OnNoticeRemoved += new NoticeEventHandler(notices_OnNoticeRemoved);
			networks = new NetworkCollection();
			// Subscribing before any network is added makes sure every connected network gets its
			// channel handlers hooked up in networks_NetworkAdded.
			networks.NetworkAdded += new CollectionChange(networks_NetworkAdded);
			networks.NetworkRemoved += new CollectionChange(networks_NetworkRemoved);

			servers = new ServerList();
			servers.OnServerRemoved += new ServerList.ServerEventHandler(serversList_OnServerRemoved);
			servers.OnServerAdded += new ServerList.ServerEventHandler(serversList_OnServerAdded);
		}

		/// <summary>
		/// Drops all connections.
		/// </summary>
		public void DisconnectAllNetworks()
		{
			try
			{
				// Any exception thrown while disconnecting is swallowed, and it also ends the
				// loop, so the networks after the failing one are not disconnected.
				foreach(Network network in networks)
				{
					if (network.IsConnected) network.Disconnect();
				}
			}
			catch{}
		}
		/// <summary>
		/// Connects to specified network.
		/// </summary>
		/// <param name="network">Name of network to connect to.</param>
		/// <returns>True if network connected, otherwise false if already connected.</returns>
		public bool ConnectNetwork(string network)
		{
			ServerInfo sinfo = servers.GetServerInfoByNetwork(network);
			// Returns false only when the network is already fully connected. An unknown network
			// name still returns true even though nothing is started, and a network that is still
			// pending also returns true because the overload below ignores it.
			Network nconnected = sinfo != null ? networks[sinfo.Name] : null;
			if (nconnected != null) return false;
			if (sinfo != null) ConnectNetwork(strDefaultNick, strOtherNicks, strRealName, strEmail, sinfo);
			return true;
		}
		/// <summary>
		/// Disconnects from specified network.
		/// </summary>
		/// <param name="network">Name of network to disconnect from.</param>
		public void DisconnectNetwork(string network)
		{
			Network n = networks[network];
			if (n != null) n.Disconnect();
		}
		/// <summary>
		/// Checks to see if a network is connected.
		/// </summary>
		/// <param name="network">Name of network.</param>
		/// <returns>True if network is connected, otherwise false.</returns>
		public bool CheckIfNetworkIsConnected(string network)
		{
			return networks[network] != null;
		}
		/// <summary>
		/// Quick check to see if user is online.
		/// </summary>
		/// <remarks>If you want to get more detailed information about the user then use the 'GetUserInfo' method.</remarks>
		/// <param name="network">Network in which user is located.</param>
		/// <param name="nick">Nickname of user.</param>
		/// <returns>True if user is online, otherwise false.</returns>
		public bool CheckIfNickIsOnline(string network, string nick)
		{
			Network n = networks[network];
			if (n != null) return n.CheckIfUserIsOnline(nick);
			return false;
		}
		/// <summary>
		/// Connects to the network specified and joins the owner to a channel.
		/// </summary>
		/// <param name="network">Network to connect to.</param>
		/// <param name="channel">Channel to join.</param>
		public void ConnectNetworkAndJoinChannel(string network, string channel)
		{
			ServerInfo sinfo = servers.GetServerInfoByNetwork(network);
			if (sinfo != null)
			{
				// An existing channel entry is marked to auto-join rather than duplicated; the new
				// entry has an empty second argument.
				ChannelInfo cinfo = sinfo.Channels[channel];
				if (cinfo != null) cinfo.AutoJoin = true;
				else
				{
					cinfo = new ChannelInfo(channel, "", true);
					sinfo.Channels.Add(cinfo);
				}
				
				ConnectNetwork(strDefaultNick, strOtherNicks, strRealName, strEmail, sinfo);
			}
		}
		/// <summary>
		/// Connects to all the networks in the server list.
		/// </summary>
		public void ConnectAllNetworks()
		{
			foreach(ServerInfo sinfo in servers)
			{
				ConnectNetwork(sinfo.Name);
			}
		}
		/// <summary>
		/// Gets the number of channels the network has in its server list.
		/// </summary>
		/// <param name="network">Network to check.</param>
		/// <returns>Number of channels.</returns>
		public int GetChannelCount(string network)
		{
			ServerInfo sinfo = servers.GetServerInfoByNetwork(network);
			if (sinfo != null) return sinfo.Channels.Count;
			// -1 means the network is not in the server list, which tells it apart from a known
			// network that has zero channels.
			return -1;
		}
		/// <summary>
		/// Gets the ServerInfo class from the connected network.
		/// </summary>
		/// <param name="network">Network to get.</param>
		/// <returns>Returns the ServerInfo structure in use by the connected network.</returns>
		public ServerInfo GetServerInfo(string network)
		{
			return servers.GetServerInfoByNetwork(network);
		}
		/// <summary>
		/// Gets a list of servers that the application supports.
		/// </summary>
		/// <returns>String array of networks.</returns>
		public string[] GetAllNetworks()
		{
			string[] names = new string[servers.Count];
			int i = 0;
			foreach(ServerInfo sinfo in servers)
			{
				names[i] = sinfo.Name;
				i++;
			}
			return names;
		}
		/// <summary>
		/// Gets the ServerInfo class from the connected network.
		/// </summary>
		/// <param name="index">Index to get.</param>
		/// <returns>Returns the ServerInfo structure in use by the connected network.</returns>
		public ServerInfo GetServerInfo(int index)
		{
			return servers[index];
		}
		public ServerInfo.ChannelCollection GetChannelsList(string network)
		{
			ServerInfo sinfo = servers.GetServerInfoByNetwork(network);
			if (sinfo != null) return sinfo.Channels;
			return new ServerInfo.ChannelCollection();
		}
		/// <summary>
		/// Gets the host name of the network specified.
		/// </summary>
		/// <param name="network">Network to get host from.</param>
		/// <returns>Returns the host name of the network specified, if not found, then null.</returns>
		public string GetServerHost(string network)
		{
			ServerInfo sinfo = servers.GetServerInfoByNetwork(network);
			if (sinfo != null) return sinfo.Host;
			return null;
		}
		/// <summary>
		/// Reloads the servers list.
		/// </summary>
		public void LoadServersList()
		{
			servers.LoadServersList();
		}
		/// <summary>
		/// Processes an IRC link and joins a channel or creates a new server/channel in the server list.
		/// </summary>
		/// <param name="link">The link to process.</param>
		public void ProcessIrcLink(string link)
		{
			link = link.Replace("irc://", "");

			string[] linkparts = link.Split(new char[]{'/'});
			
			string server = "";
			if (linkparts.Length > 0) server = linkparts[0];
			string channel = "";
			if (linkparts.Length > 1) channel = linkparts[1];

			string network = "";
			// A link with no host is ignored.
			if (server == "") return;
			// A link may name a port after the host ("irc://host:port/channel"); a link whose port
			// is not a number is ignored.
			int port = 6667;
			if (server.IndexOf(':') != -1) { if (!int.TryParse(server.Substring(server.IndexOf(':') + 1), out port)) return; server = server.Substring(0, server.IndexOf(':')); }
			// Hosts starting with "irc" or "us" take the second label as the network name, so
			// "irc.example.net" gives "example". Any other host drops its last label only, so
			// "chat.example.net" gives "chat.example".
			if (server.StartsWith("irc")) { string[] na = server.Split(new char[]{'.'}); if (na.Length > 1) network = na[1]; }
			else if (server.StartsWith("us")) { string[] na = server.Split(new char[]{'.'}); if (na.Length > 1) network = na[1]; }
			else
			{
				// A host with no dot has no trailing label to drop. GetUpperBound(0) is then 0,
				// and the whole host is replaced by an empty string, so the network name becomes
				// empty.
				string[] na = server.Split(new char[]{'.'});
				int index = na.GetUpperBound(0);
				string str = "." + na[index];
			    network = server.Replace(str, "");
			}

			// The channel name gets one "#", also when the link path already holds it.
			ChannelInfo cinfoTemp = new ChannelInfo("#" + channel.TrimStart('#'), "n/a", true);
			// The server list is indexed here by host name, while the other lookups go through
			// GetServerInfoByNetwork.
			ServerInfo sinfoTemp = servers[server];
			// A known server with a link that has no channel falls into the else branch below and
			// is added to the list again.
			if (sinfoTemp != null && channel != "")
			{
				ChannelInfo cinfoT = sinfoTemp.Channels[cinfoTemp.Channel];
				if (cinfoT == null)
				{
					sinfoTemp.Channels.Add(cinfoTemp);
					servers.SaveServersList();
					// ConnectNetwork returns false only when the network is already connected, so
					// the join is sent directly in that case. Otherwise the new auto-join channel
					// entry is relied on when the connection is made.
					if (connectnetworkonadd && !ConnectNetwork(sinfoTemp.Name))
						JoinChannel(sinfoTemp.Name, cinfoTemp.Channel);
				}
			}
			else
			{
				// Without a port in the link the default IRC port 6667 is used.
				sinfoTemp = new ServerInfo(network, server, port, true);
				if (channel != "") sinfoTemp.Channels.Add(cinfoTemp);
				// The entry is passed to both Add and AddServerInfo.
				servers.Add(sinfoTemp);
				servers.AddServerInfo(sinfoTemp);
				if (connectnetworkonadd) ConnectNetwork(sinfoTemp.Name);
			}
		}

		private bool connectnetworkonadd = true;
		public bool ConnectNetworkOnAdd
		{
			get
			{
				return connectnetworkonadd;
			}
			set
			{
				if (connectnetworkonadd != value)
					connectnetworkonadd = value;
			}
		}
		/// <summary>
		/// Sends a client command to a network.
		/// </summary>
		/// <param name="network">Network to send command to.</param>
		/// <param name="message">Command to send.</param>
		public void SendMessageToNetwork(string network, string message)
		{
			Network n = networks[network];
			if (n != null) n.SendText(message);
		}
		/// <summary>
		/// Resumes an XDCC transfer by sending a command to verify the 'Pack Acceptance'. ASSUMES 'resume accept' is pending.
		/// </summary>
		/// <param name="network">Network in use.</param>
		/// <param name="message">Message to send.</param>
		/// <param name="nick">Nickname of bot.</param>
		/// <param name="tid">TID of transfer.</param>
		public void ResumeXDCCPack(string network, string message, string nick, int tid)
		{
			Network n = networks[network];
			if (n != null)
			{
				// The id is only recorded if the same bot, network and id are not already pending,
				// so a retried resume does not create duplicate entries.
				if(!CheckIfTransferInfoExists(nick, network, tid))
					arrTRequests.Add(new TRequest(nick, network, tid));
				n.SendText(message);
			}
		}
		/// <summary>
		/// Sends an FServe trigger to a nick on a connected network.
		/// </summary>
		/// <param name="network">Network the FServe is on.</param>
		/// <param name="trigger">The trigger.</param>
		/// <param name="nick">Nick of the FServe.</param>
		/// <param name="channel">Channel the nick is in.</param>
		public void TriggerFServe(string network, string trigger, string nick, string channel)
		{
			Network n = networks[network];
			if (n != null) n.TriggerFServe(trigger, nick, channel);
		}
		/// <summary>
		/// Gets a list of connected networks.
		/// </summary>
		/// <returns>string array of connected networks.</returns>
		public string[] GetConnectedNetworks()
		{
			string[] names = new string[networks.Count];
			int i = 0;
			foreach(Network n in networks)
			{
				names[i] = n.Name;
				i++;
			}
			return names;
		}
		/// <summary>
		/// Gets a list of networks that are not currently connected.
		/// </summary>
		/// <returns>string array of disconnected networks.</returns>
		public string[] GetDisconnectedNetworks()
		{
			// This assumes every connected network appears in the server list. If a connected
			// network had no matching entry, the array would be too small and the loop would
			// overrun it.
			string[] names = new string[servers.Count - networks.Count];
			int i = 0;
			foreach(ServerInfo sinfo in servers)
			{
				Network nconnected = networks[sinfo.Name];
				if (nconnected == null)
				{
					names[i] = sinfo.Name;
					i++;
				}
			}
			return names;
		}
		/// <summary>
		/// Auto-connects all networks marked as 'Auto-Connect' in the servers list.
		/// </summary>
		public void AutoConnectNetworks()
		{
			foreach(ServerInfo sinfo in servers)
			{
				if (sinfo.AutoConnect) ConnectNetwork(sinfo.Name);
			}
		}
		/// <summary>
		/// Connect to an IRC network.
		/// </summary>
		/// <param name="nick">Main nick.</param>
		/// <param name="others">Array of secondary nicks.</param>
		/// <param name="name">Real name of user.</param>
		/// <param name="email">Email address.</param>
		/// <param name="sinfo">Information structure concerning network server.</param>
		public void ConnectNetwork(string nick, string[] others, string name, string email, ServerInfo sinfo)
		{
			// Missing user details raise UserInformationNotValid instead of connecting. An empty
			// array of other nicks is accepted; only null is rejected.
			if (nick == "" || nick == null || others == null || name == null || name == ""
				|| email == null || email == "")
			{
				if (this.UserInformationNotValid != null)
					this.UserInformationNotValid(this, new EventArgs());
				return;
			}

			// A network that is already connecting or reconnecting is left alone, so repeated
			// calls do not open a second connection.
			Network npending = tmpnetworks[sinfo.Name];
			if (npending != null) return;

			Network nconnected = networks[sinfo.Name];
			if (nconnected == null)
			{
				// All handlers are attached before Connect, so events raised during the connect
				// are not missed.
				Network n = new Network(name, others, email, nick, bTryOtherNicks, sinfo);

				n.OnFServeAdReceived += new Network.NetworkFServeAdMessageReceivedHandler(n_OnFServeAdReceived);
				n.OnXDCCAdReceived += new Network.NetworkXDCCAdMessageReceivedHandler(n_OnXDCCAdReceived);
				n.OnQueueStatusChangedNotice += new Network.NetworkXDCCQueueStatusEventHandler(n_OnQueueStatusChangedNotice);
				n.OnXDCCRemotelyQueuedNotice += new Network.NetworkXDCCRemotelyQueuedNoticeEventHandler(n_OnXDCCRemotelyQueuedNotice);
				n.OnXDCCAlreadyQueuedNotice += new Network.NetworkXDCCQueueStatusEventHandler(n_OnXDCCAlreadyQueuedNotice);
				n.OnXDCCTooManyTransfersNotice += new Network.NetworkXDCCQueueStatusEventHandler(n_OnXDCCTooManyTransfersNotice);
				n.OnBytesStatusChange += new EventHandler(n_OnBytesStatusChange);
				n.OnDurationTick += new EventHandler(n_OnDurationTick);
				n.OnNetworkConnected += new Network.NetworkEventHandler(n_OnNetworkConnected);
				n.OnNetworkDisonnected += new Network.NetworkEventHandler(n_OnNetworkDisonnected);
				n.OnNetworkReconnecting += new Network.NetworkEventHandler(n_OnNetworkReconnecting);
				n.OnNetworkReconnectTimedout += new EventHandler(n_OnNetworkReconnectTimedout);
				n.OnDCCFileSendMessage += new Network.NetworkDCCFileSendMessageEventHandler(n_OnDCCFileSendMessage);
				n.OnXDCCFileSendNotice += new Network.NetworkXDCCFileSendNoticeEventHandler(n_OnXDCCFileSendNotice);
				n.OnDCCFileAcceptMessage += new Network.NetworkDCCFileAcceptMessageEventHandler(n_OnDCCFileAcceptMessage);
				n.OnNetworkErrorOccured += new Network.NetworkErrorOccuredEventHandler(OnErrorOccuring);
				n.OnNetworkNoticeReceived += new Network.NetworkNoticeEventHandler(n_OnNetworkNoticeReceived);
				n.OnDCCFServeChatMessage += new Network.NetworkFServeChatMessageEventHandler(n_OnDCCFServeChatMessage);
				n.ErrorNoSuchNick += new Network.ErrorNoSuchNickEventHandler(n_ErrorNoSuchNick);
				n.ReplyWhoIsIdle += new Network.ReplyWhoIsIdleEventHandler(n_ReplyWhoIsIdle);
				n.ReplyEndOfWhoIs += new Network.ReplyEndOfWhoIsEventHandler(n_ReplyEndOfWhoIs);
				n.ReplyWhoIsChannels += new Network.ReplyWhoIsChannelsEventHandler(n_ReplyWhoIsChannels);
				// The network is added to the pending set before Connect, which connects on another
				// thread: n_OnNetworkConnected must find it there to move it into 'networks'.
				tmpnetworks.Add(n);
				n.Connect();
			}
		}
		/// <summary>
		/// Gets the total users in a channel.
		/// </summary>
		/// <param name="network">Network currently connected in.</param>
		/// <param name="channel">Channel to get total users from.</param>
		/// <returns>Total users in a channel.</returns>
		public int GetTotalUsersInChannel(string network, string channel)
		{
			int intTotalUsers = 0;
			Network n = networks[network];
			if (n != null)
			{
				Channel c = n.Channels[channel];
				if (c != null) intTotalUsers = c.Users.Count;
			}
			return intTotalUsers;
		}
		/// <summary>
		/// Gets the title of a channel in a specific network.
		/// </summary>
		/// <param name="network">Network the bot is connected with.</param>
		/// <param name="channel">Channel to get title of.</param>
		/// <returns>Returns title to channel.</returns>
		public string GetChannelTitle(string network, string channel)
		{
			string strTitle = "";
			Network n = networks[network];
			if (n != null)
			{
				Channel c = n.Channels[channel];
				if (c != null) strTitle = c.Title;
			}
			return strTitle;
		}

		/// <summary>
		/// Leaves a specified channel in a network.
		/// </summary>
		/// <param name="network">Network in use.</param>
		/// <param name="channel">Channel to leave.</param>
		public void LeaveChannel(string network, string channel)
		{
			Network n = networks[network];
			if (n != null) n.LeaveChannel(channel);
		}

		/// <summary>
		/// Leaves all joined channels in a specified network.
		/// </summary>
		/// <param name="network">Network in use.</param>
		public void LeaveAllChannels(string network)
		{
			Network n = networks[network];
			if (n != null) n.LeaveAllChannels();
		}

		/// <summary>
		/// Joins a network's channel.
		/// </summary>
		/// <param name="network">Network to use.</param>
		/// <param name="channel">Channel to join.</param>
		public void JoinChannel(string network, string channel)
		{
			Network n = networks[network];
			if (n != null) n.JoinChannel(channel);
			else ConnectNetworkAndJoinChannel(network, channel);
		}

		public void JoinAllChannels(string network)
		{
		}

		/// <summary>
		/// Obtains total connected networks.
		/// </summary>
		/// <returns>Total connected networks.</returns>
		public int GetTotalConnectedNetworks()
		{
			return networks.Count;
		}

		/// <summary>
		/// Obtains channel status.
		/// </summary>
		/// <param name="network">Network to check.</param>
		/// <param name="channel">Channel to check.</param>
		/// <returns>String status message.</returns>
		public string GetChannelStatus(string network, string channel)
		{
			string status = "Not Joined";
			Network n = networks[network];
			if (n != null)
			{
				Channel c = n.Channels[channel];
				if (c != null) status = "Joined";
			}
			return status;
		}
		/// <summary>
		/// Obtains the total users on all connected networks.
		/// </summary>
		/// <returns>int value of total users on all connected networks.</returns>
		public int GetTotalUsers()
		{
			int users = 0;
			// Indexes networks by position; the count is read once at the start, so the collection
			// must not change during the loop.
			for(int i = 0, j = networks.Count; i < j; i++)
			{
				users += networks[i].TotalUsers;
			}
			return users;
		}
		/// <summary>
		/// Gets the total users in a specific network.
		/// </summary>
		/// <param name="network">Network to check.</param>
		/// <returns>Returns an integer representing total users in a specific network.</returns>
		public int GetTotalUsersFromNetwork(string network)
		{
			int users = 0;
			Network n = networks[network];
			if (n != null) users = n.TotalUsers;
			return users;
		}

		void OnErrorOccuring(object sender, Network.NetworkErrorEventArgs e)
		{
			if (OnNetworkErrorOccured != null) OnNetworkErrorOccured(this, e);
		}

		void OnChannelJoinedSuccess(object sender, Network.NetworkChannelJoinEventArgs e)
		{
		}

		void OnUserJoinedChannelSuccess(object sender, Network.NetworkChannelJoinEventArgs e)
		{
		}

		#region Collection Stuff
		private void networks_NetworkAdded(int index, Network network)
		{
			// Channel handlers are attached once per network, when the network joins the connected
			// set. Nothing in networks_NetworkRemoved detaches them.
			network.Channels.OnChannelAdded += new ChannelEventHandler(Channels_OnChannelAdded);
			network.Channels.OnChannelRemoved += new ChannelEventHandler(Channels_OnChannelRemoved);
		}

		private void networks_NetworkRemoved(int index, Network network)
		{

		}

		private void Channels_OnChannelAdded(Channel channel)
		{
			// This running count goes up and down with every channel add and remove event across
			// all networks, and it is what GetTotalJoinedChannels returns.
			intTotalJoinedChannels++;
			channel.Users.OnUserAdded += new UserEventHandler(Users_OnUserAdded);
			channel.Users.OnUserRemoved += new UserEventHandler(Users_OnUserRemoved);
			if (OnChannelJoined != null) OnChannelJoined(channel);
		}

		private void Channels_OnChannelRemoved(Channel channel)
		{
			intTotalJoinedChannels--;
			// Removing a freshly created delegate works because delegates that target the same
			// method on the same instance compare equal.
			channel.Users.OnUserAdded -= new UserEventHandler(Users_OnUserAdded);
			channel.Users.OnUserRemoved -= new UserEventHandler(Users_OnUserRemoved);
			if (OnChannelQuit != null) OnChannelQuit(channel);
		}

		private void Users_OnUserAdded(User user)
		{
			user.OnUserNickChanged += new UserEventHandler(user_OnUserNickChanged);
			if (OnUserJoined != null) OnUserJoined(user);
		}

		private void Users_OnUserRemoved(User user)
		{
			user.OnUserNickChanged -= new UserEventHandler(user_OnUserNickChanged);
			if (OnUserQuit != null) OnUserQuit(user);
		}
		#endregion
		#region Network Events
		void n_OnFServeAdReceived(object sender, Network.FServeAdReceivedEventArgs e)
		{
			if (OnFServeAdReceived != null) OnFServeAdReceived(sender, e);
		}

		/// <summary>
		/// Sets up event notifications from a network specified.
		/// </summary>
		/// <param name="network">Network to get notifications from.</param>
		public void ReceiveNetworkNotifications(string network)
		{
			strCurrentNotificationNetwork = network;
		}
		/// <summary>
		/// Removes event notifications from the current network.
		/// </summary>
		public void StopReceivingNetworkNotifications()
		{
			strCurrentNotificationNetwork = null;
		}

		/// <summary>
		/// Gets a duration string in hh:mm:ss format denoting the connection time of the current session.
		/// </summary>
		/// <param name="network">Network to get duration from.</param>
		/// <returns>A duration string.</returns>
		public string GetNetworkDuration(string network)
		{
			string duration = "";
			Network n = networks[network];
			if (n != null) duration = n.GetDuration();
			return duration;
		}

		private int intTotalJoinedChannels = 0;
		/// <summary>
		/// Total joined channels on all networks.
		/// </summary>
		/// <returns>Returns total joined channels on all networks.</returns>
		public int GetTotalJoinedChannels()
		{
			return intTotalJoinedChannels;
		}
		/// <summary>
		/// Total joined channels on a specified network.
		/// </summary>
		/// <returns>Returns total joined channels on the specified network.</returns>
		public int GetJoinedChannelsOnNetwork(string network)
		{
			int intTotal = 0;
			Network n = networks[network];
			if (n != null) intTotal = n.GetTotalJoinedChannels();
			return intTotal;
		}
		private System.Collections.ArrayList arrTRequests = new System.Collections.ArrayList();

		/// <summary>
		/// Sends an XDCC request for a XDCC pack on a specified XDCC bot.
		/// </summary>
		/// <param name="nick">XDCC bot name.</param>
		/// <param name="network">Network the XDCC bot is on.</param>
		/// <param name="pack">Pack number from XDCC bot.</param>
		/// <param name="tid">Expected targa id. It expects this TID for the filename of the downloaded file.</param>
		/// <returns>Returns true if pack could be sent, otherwise false.</returns>
		public bool RequestXDCCPack(string nick, string network, int pack, int tid)
		{
			bool bSuccessful = false;
			Network n = networks[network];
			if (n != null)
			{
				// The request is recorded before the bot is asked, so its reply can already find
				// the id. The entry is kept even if RequestPack fails.
				if(!CheckIfTransferInfoExists(nick, network, tid))
					arrTRequests.Add(new TRequest(nick, network, tid));
				bSuccessful = n.RequestPack(nick, pack);
			}
			return bSuccessful;
		}
		/// <summary>
		/// Checks to see whether a certain TID request exists.
		/// </summary>
		/// <param name="nick">Nick to use.</param>
		/// <param name="network">Network to use.</param>
		/// <param name="tid">Targa id to search for.</param>
		/// <returns>True if TID and given criteria was found, otherwise false.</returns>
		private bool CheckIfTransferInfoExists(string nick, string network, int tid)
		{
			int length = arrTRequests.Count;
			for(int i = 0; i < length; i++)
			{
				TRequest tr = (TRequest)arrTRequests[i];
				if (tr.strNetwork == network && tr.strNick == nick && tr.intTID == tid) return true;
			}
			return false;
		}
		/// <summary>
		/// Removes a file download from the XDCC bot's remote queue.
		/// </summary>
		/// <param name="nick">XDCC bot to que download from.</param>
		/// <param name="network">Network used.</param>
		/// <param name="tid">Targa pack ID.</param>
		/// <returns>True if removed from queue, otherwise false.</returns>
		public bool RemoveRemoteQueue(string nick, string network, int tid)
		{
			// The local id is dropped even when the network is not connected and no remote removal
			// is sent.
			RemoveTransferID(nick, network, tid);
			Network n = networks[network];
			if (n != null) return n.RemoveQueue(nick);
			return false;
		}
		/// <summary>
		/// Removes the TID of a XDCC pack request to a bot.
		/// </summary>
		/// <param name="nick">XDCC bot the pack request was sent to.</param>
		/// <param name="network">Network to use.</param>
		/// <param name="tid">Pack Targa ID</param>
		/// <returns>True if successful, otherwise false.</returns>
		public bool RemoveTransferID(string nick, string network, int tid)
		{
			int index = -1;

			int length = arrTRequests.Count;
			for(int i = 0; i < length; i++)
			{
				TRequest tr = (TRequest)arrTRequests[i];
				// When the same entry appears more than once, the last match is removed, and only
				// that one.
				if (tr.strNetwork == network && tr.strNick == nick && tr.intTID == tid) index = i;
			}
			if (index != -1)
			{
				arrTRequests.RemoveAt(index);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Finds the id of the oldest request to a bot, as a bot answers in the order it was asked,
		/// matching the nick without regard to case. Returns 0 when there is none, so callers get 0
		/// for an unknown transfer. When 'remove' is true the entry is consumed, and a second
		/// message from the same bot then maps to the next request or to 0.
		/// </summary>
		private int GetTransferID(string nick, string network, bool remove)
		{
			int tid = 0;
			int index = -1;

			int length = arrTRequests.Count;
			for(int i = 0; i < length; i++)
			{
				TRequest tr = (TRequest)arrTRequests[i];
				if (tr.strNetwork == network && tr.strNick.ToUpper() == nick.ToUpper())
				{ tid = tr.intTID; index = i; break; }
			}

			if (remove && index != -1) arrTRequests.RemoveAt(index);
			return tid;
		}
		/// <summary>
		/// Gets the bytes sent and receieved in download or upload in any network.
		/// </summary>
		/// <param name="network">Network to get sent/receieved bytes from.</param>
		/// <param name="totalrec">Total bytes received.</param>
		/// <param name="currentrec">Current Bytes Received.</param>
		/// <param name="totalsent">Total bytes sent.</param>
		/// <param name="currentsent">Current bytes sent.</param>
		public void GetNetworkBytesStatus(string network, out long totalrec, out long currentrec, out long totalsent, out long currentsent)
		{
			totalrec = 0;
			currentrec = 0;
			totalsent = 0;
			currentsent = 0;
			Network n = networks[network];
			if (n != null) n.GetBytesStatus(out totalrec, out currentrec, out totalsent, out currentsent);
		}

		void n_OnDCCFServeChatMessage(object sender, Network.FServeChatMessageEventArgs e)
		{
			if (OnDCCFServeChatMessage != null) OnDCCFServeChatMessage(sender, e);
		}

		void n_ErrorNoSuchNick(object sender, Network.ErrorNoSuchNickEventArgs e)
		{
			if (ErrorNoSuchNick != null) ErrorNoSuchNick(sender, e);
		}

		void n_ReplyWhoIsIdle(object sender, Network.ReplyWhoIsIdleEventArgs e)
		{
			if (ReplyWhoIsIdle != null) ReplyWhoIsIdle(sender, e);
		}

		void n_ReplyEndOfWhoIs(object sender, Network.ReplyEndOfWhoIsEventArgs e)
		{
			if (ReplyEndOfWhoIs != null) ReplyEndOfWhoIs(sender, e);
		}

		void n_ReplyWhoIsChannels(object sender, Network.ReplyWhoIsChannelsEventArgs e)
		{
			if (ReplyWhoIsChannels != null) ReplyWhoIsChannels(sender, e);
		}

		void n_OnXDCCAdReceived(object sender, Network.XDCCAdReceivedEventArgs e)
		{
			if (OnXDCCBotAdReceived != null) OnXDCCBotAdReceived(sender, e);
		}

		void n_OnDurationTick(object sender, EventArgs e)
		{
			Network n = sender as Network;
			if (n != null)
			{
				if (strCurrentNotificationNetwork == null) return;
				// Duration ticks are forwarded only for the network picked with
				// ReceiveNetworkNotifications, with the name compared without regard to case.
				if (n.Name.ToUpper() != strCurrentNotificationNetwork.ToUpper()) return;
				if (OnNetworkDurationTick != null) OnNetworkDurationTick(this, new Network.NetworkEventArgs(n.Name, n.Host, n.Port));
			}
		}

		void n_OnDCCFileSendMessage(object sender, Network.DCCFileSendMessageEventArgs e)
		{
			// A file send ends the request, so its id is consumed here. Queue notices below only
			// read the id, leaving it for the later send.
			e.TID = GetTransferID(e.Nick, e.Network, true);
			if (OnDCCFileSendMessage != null) OnDCCFileSendMessage(sender, e);
		}

		void n_OnBytesStatusChange(object sender, EventArgs e)
		{
			Network n = sender as Network;
			if (n != null)
			{
				if (OnNetworkBytesStatusChange != null) OnNetworkBytesStatusChange(this, new Network.NetworkEventArgs(n.Name, n.Host, n.Port));
			}
		}

		void n_OnXDCCFileSendNotice(object sender, Network.XDCCFileSendNoticeEventArgs e)
		{
			e.TID = GetTransferID(e.Nick, e.Network, false);
			if (OnXDCCFileSendNotice != null) OnXDCCFileSendNotice(sender, e);
		}
		#endregion

		void serversList_OnServerAdded(ServerInfo serverinfo)
		{
			if (OnServerAdded != null) OnServerAdded(serverinfo);
		}

		void serversList_OnServerRemoved(ServerInfo serverinfo)
		{
			if (OnServerRemoved != null) OnServerRemoved(serverinfo);
		}

		void n_OnDCCFileAcceptMessage(object sender, Network.DCCFileAcceptMessageEventArgs e)
		{
			e.TID = GetTransferID(e.Nick, e.Network, true);
			if (OnDCCFileAcceptMessage != null) OnDCCFileAcceptMessage(sender, e);
		}

		void n_OnQueueStatusChangedNotice(object sender, Network.XDCCFileQueueNoticeEventArgs e)
		{
			e.TID = GetTransferID(e.Nick, e.Network, false);
			if (OnQueueStatusChangedNotice != null) OnQueueStatusChangedNotice(sender, e);
		}

		void n_OnXDCCRemotelyQueuedNotice(object sender, Network.XDCCRemotelyQueuedNoticeEventArgs e)
		{
			e.TID = GetTransferID(e.Nick, e.Network, false);
			if (OnXDCCRemotelyQueuedNotice != null) OnXDCCRemotelyQueuedNotice(sender, e);
		}

		void user_OnUserNickChanged(User user)
		{
			if (OnUserNickChanged != null) OnUserNickChanged(user);
		}

		void n_OnXDCCAlreadyQueuedNotice(object sender, Network.XDCCFileQueueNoticeEventArgs e)
		{
			e.TID = GetTransferID(e.Nick, e.Network, false);
			if (OnXDCCAlreadyQueuedNotice != null) OnXDCCAlreadyQueuedNotice(sender, e);
		}

		void n_OnNetworkNoticeReceived(object sender, Network.NetworkNoticeEventArgs e)
		{
			Notice notice = new Notice(e.Nick, e.Network, e.Message, e.Time);
			notices.Add(notice);
		}

		void notices_OnNoticeAdded(Notice notice)
		{
			if (OnNoticeRecieved!= null) OnNoticeRecieved(notice);
		}

		void notices_OnNoticeRemoved(Notice notice)
		{
			if (OnNoticeRemoved != null) OnNoticeRemoved(notice);
		}

		void n_OnNetworkConnected(object sender, Network.NetworkEventArgs e)
		{
			// Moves the network from pending to connected. Add must come first so
			// networks_NetworkAdded can hook up its channels. The connected event is raised even
			// if the network was not pending.
			Network n = tmpnetworks[e.Network];
			if (n != null)
			{
				networks.Add(n);
				tmpnetworks.Remove(n);
			}
			if (OnNetworkConnected != null) OnNetworkConnected(this, e);
		}

		void n_OnNetworkDisonnected(object sender, Network.NetworkEventArgs e)
		{
			// If the network never reached the connected set, the indexer may return null and
			// Remove is called with it.
			networks.Remove(networks[e.Network]);
			if (OnNetworkDisconnected != null) OnNetworkDisconnected(this, e);
			if (networks.Count == 0)
			{
				// Raised each time the last connected network goes away, so listeners can reset
				// totals that span all networks.
				if (OnNetworksCleared != null) OnNetworksCleared(this, new EventArgs());
			}
		}

		void n_OnNetworkReconnecting(object sender, Network.NetworkEventArgs e)
		{
			Network n = sender as Network;
			// The sender is assumed to be a Network. A reconnecting network goes back into the
			// pending set, which stops ConnectNetwork from starting a second connection meanwhile.
			Network npending = tmpnetworks[n.Name];
			if (npending == null)
			{
				tmpnetworks.Add(n);
			}

		}

		void n_OnXDCCTooManyTransfersNotice(object sender, Network.XDCCFileQueueNoticeEventArgs e)
		{
			// A too-many-transfers reply consumes the id, so that request is no longer tracked.
			e.TID = GetTransferID(e.Nick, e.Network, true);
			if (OnXDCCTooManyTransfersNotice != null) OnXDCCTooManyTransfersNotice(sender, e);
		}

		void n_OnNetworkReconnectTimedout(object sender, EventArgs e)
		{
			Network n = sender as Network;
			Network npending = tmpnetworks[n.Name];
			if (npending != null)
			{
				// Once reconnecting gives up, the network leaves the pending set so a later
				// ConnectNetwork can create a new connection.
				tmpnetworks.Remove(n);
			}
		}

		/// <summary>
		/// Gets user info.
		/// </summary>
		/// <param name="network">Network user is in.</param>
		/// <param name="nick">Name of user.</param>
		/// <param name="onlinestat">Limited search.</param>
		/// <param name="detailedinfo">Detailed search.</param>
		public bool GetUserInfo(string network, string nick, bool onlinestat, bool detailedinfo)
		{
			// Without onlinestat the result is always false. The detailed lookup only sends a
			// WHOIS; the return value is still the quick online check.
			if (onlinestat)
			{
				if (detailedinfo)
				{
					Network n = networks[network];
					if(n != null) n.WhoIs(nick);
				}
				return CheckIfNickIsOnline(network, nick);
			}
			return false;
		}
	}
}
