using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using NetworkHandler;
using GroupViewPlus;

namespace Spider
{
	/// <summary>
	/// The Networks page: a group per network of the server list with its channels, the notices
	/// that arrive, the selected network's traffic and the details of a user in a channel.
	/// </summary>
	public partial class frmMain
	{
		#region Network Vars
		private NetworkManager networkManager;
		/// <summary>
		/// Holds each clipboard-caught link with the time it was caught.
		/// </summary>
		private NetworkLinkCollection networkLinks;

		private System.Windows.Forms.Panel pnlNetworks;
		private System.Windows.Forms.Panel pnlNetworksTop;
		private System.Windows.Forms.Panel pnlNetworkDetails;
		private System.Windows.Forms.TextBox txtIrcLink;
		private System.Windows.Forms.Button btnOpenIrcLink;
		private System.Windows.Forms.Button btnConnectNetwork;
		private System.Windows.Forms.Button btnDisconnectNetwork;
		private System.Windows.Forms.Button btnJoinChannel;
		private System.Windows.Forms.Button btnLeaveChannel;
		private GroupViewPlus.GroupView gvNetworks;
		private System.Windows.Forms.Label lblNetworkStatus;
		private System.Windows.Forms.Label lblUsers;
		private System.Windows.Forms.ListBox lstUsers;
		private System.Windows.Forms.TextBox txtUserInfo;
		private System.Windows.Forms.Label lblNotices;
		private System.Windows.Forms.ListBox lstNotices;
		private System.Windows.Forms.Label lblCaughtLinks;
		private System.Windows.Forms.ListBox lstCaughtLinks;
		private System.Windows.Forms.Timer tmrClipboard;

		/// <summary>
		/// Group -> network name, Item -> string[]{network, channel}, "network\nchannel" -> Item.
		/// </summary>
		private Hashtable htNetworkGroups = new Hashtable();
		/// <summary>
		/// Filled only by UpdateChannelItem, together with htItemsByChannel, and never emptied,
		/// just as groups and items are never removed.
		/// </summary>
		private Hashtable htChannelItems = new Hashtable();
		private Hashtable htItemsByChannel = new Hashtable();
		/// <summary>
		/// A null network means nothing is selected yet. A null channel with a network set means a
		/// group was selected rather than a channel item.
		/// </summary>
		private string strSelectedNetwork = null;
		private string strSelectedChannel = null;
		/// <summary>
		/// The last clipboard text acted on, so a link still on the clipboard is caught only once
		/// rather than on every tick.
		/// </summary>
		private string strLastClipboardText = "";
		/// <summary>
		/// Set from the moment a refresh is posted until RefreshNetworks starts, so events in
		/// between post nothing more.
		/// </summary>
		private bool bNetworksRefreshPending = false;
		#endregion

		/// <summary>
		/// Creates the network manager and the Networks page, and loads the server list.
		/// </summary>
		private void InitializeNetworks()
		{
			Settings settings = settingsManager.Settings;

			networkManager = new NetworkManager(this);
			networkManager.TryOtherNicks = settings.TryOtherNicks;
			// The setting is in seconds and is scaled to milliseconds, so 30 becomes 30000. These
			// are static fields, so they apply to every Network.
			Network.RECONNECT_INTERVAL = settings.NetworkReconnectionTimeout * 1000;
			Network.MAX_RETRIES = settings.MaxNetworkReconnectionRetries;
			Network.MAX_CHANNELS = settings.MaxChannelsToJoin;
			networkLinks = new NetworkLinkCollection();

			// The page is built before the handlers are joined, since the handlers touch its
			// controls.
			InitializeNetworksPage();

			networkManager.OnNetworkConnected += new Network.NetworkEventHandler(networkManager_NetworkChanged);
			networkManager.OnNetworkDisconnected += new Network.NetworkEventHandler(networkManager_NetworkChanged);
			networkManager.OnChannelJoined += new ChannelEventHandler(networkManager_ChannelChanged);
			networkManager.OnChannelQuit += new ChannelEventHandler(networkManager_ChannelChanged);
			networkManager.OnUserJoined += new UserEventHandler(networkManager_UserChanged);
			networkManager.OnUserQuit += new UserEventHandler(networkManager_UserChanged);
			networkManager.OnUserNickChanged += new UserEventHandler(networkManager_UserChanged);
			networkManager.OnServerAdded += new NetworkManager.ServerEventHandler(networkManager_OnServerAdded);
			networkManager.OnNoticeRecieved += new NoticeEventHandler(networkManager_OnNoticeRecieved);
			networkManager.OnNetworkErrorOccured += new Network.NetworkErrorOccuredEventHandler(networkManager_OnNetworkErrorOccured);
			networkManager.OnNetworkBytesStatusChange += new Network.NetworkEventHandler(networkManager_OnNetworkStatus);
			networkManager.OnNetworkDurationTick += new Network.NetworkEventHandler(networkManager_OnNetworkStatus);
			networkManager.ErrorNoSuchNick += new Network.ErrorNoSuchNickEventHandler(networkManager_ErrorNoSuchNick);
			networkManager.ReplyWhoIsIdle += new Network.ReplyWhoIsIdleEventHandler(networkManager_ReplyWhoIsIdle);
			networkManager.ReplyWhoIsChannels += new Network.ReplyWhoIsChannelsEventHandler(networkManager_ReplyWhoIsChannels);
			networkManager.ReplyEndOfWhoIs += new Network.ReplyEndOfWhoIsEventHandler(networkManager_ReplyEndOfWhoIs);
			networkManager.UserInformationNotValid += new EventHandler(networkManager_UserInformationNotValid);

			// Any refresh asked for here, before the window has a handle, is dropped by
			// QueueNetworksRefresh's handle check. The first complete refresh is the one in
			// frmMain_ShownNetworks.
			networkManager.LoadServersList();

			// By Shown the handle exists, so the BeginInvoke calls used by the event handlers can
			// succeed from then on.
			this.Shown += new EventHandler(frmMain_ShownNetworks);
			AddPage("Networks", pnlNetworks);
		}

		private void InitializeNetworksPage()
		{
			this.pnlNetworks = new System.Windows.Forms.Panel();
			this.pnlNetworksTop = new System.Windows.Forms.Panel();
			this.pnlNetworkDetails = new System.Windows.Forms.Panel();
			this.txtIrcLink = new System.Windows.Forms.TextBox();
			this.btnOpenIrcLink = new System.Windows.Forms.Button();
			this.btnConnectNetwork = new System.Windows.Forms.Button();
			this.btnDisconnectNetwork = new System.Windows.Forms.Button();
			this.btnJoinChannel = new System.Windows.Forms.Button();
			this.btnLeaveChannel = new System.Windows.Forms.Button();
			this.gvNetworks = new GroupViewPlus.GroupView();
			this.lblNetworkStatus = new System.Windows.Forms.Label();
			this.lblUsers = new System.Windows.Forms.Label();
			this.lstUsers = new System.Windows.Forms.ListBox();
			this.txtUserInfo = new System.Windows.Forms.TextBox();
			this.lblNotices = new System.Windows.Forms.Label();
			this.lstNotices = new System.Windows.Forms.ListBox();
			this.lblCaughtLinks = new System.Windows.Forms.Label();
			this.lstCaughtLinks = new System.Windows.Forms.ListBox();
			this.tmrClipboard = new System.Windows.Forms.Timer();
			// 
			// txtIrcLink
			// 
			this.txtIrcLink.Location = new System.Drawing.Point(6, 7);
			this.txtIrcLink.Name = "txtIrcLink";
			this.txtIrcLink.Size = new System.Drawing.Size(260, 20);
			// The box is prefilled with the scheme; btnOpenIrcLink_Click ignores the text until
			// something follows it.
			this.txtIrcLink.Text = "irc://";
			// 
			// btnOpenIrcLink
			// 
			this.btnOpenIrcLink.Location = new System.Drawing.Point(270, 5);
			this.btnOpenIrcLink.Name = "btnOpenIrcLink";
			this.btnOpenIrcLink.Size = new System.Drawing.Size(80, 24);
			this.btnOpenIrcLink.Text = "Open link";
			this.btnOpenIrcLink.Click += new System.EventHandler(this.btnOpenIrcLink_Click);
			// 
			// btnConnectNetwork
			// 
			this.btnConnectNetwork.Location = new System.Drawing.Point(370, 5);
			this.btnConnectNetwork.Name = "btnConnectNetwork";
			this.btnConnectNetwork.Size = new System.Drawing.Size(80, 24);
			this.btnConnectNetwork.Text = "Connect";
			this.btnConnectNetwork.Click += new System.EventHandler(this.btnConnectNetwork_Click);
			// 
			// btnDisconnectNetwork
			// 
			this.btnDisconnectNetwork.Location = new System.Drawing.Point(454, 5);
			this.btnDisconnectNetwork.Name = "btnDisconnectNetwork";
			this.btnDisconnectNetwork.Size = new System.Drawing.Size(80, 24);
			this.btnDisconnectNetwork.Text = "Disconnect";
			this.btnDisconnectNetwork.Click += new System.EventHandler(this.btnDisconnectNetwork_Click);
			// 
			// btnJoinChannel
			// 
			this.btnJoinChannel.Location = new System.Drawing.Point(538, 5);
			this.btnJoinChannel.Name = "btnJoinChannel";
			this.btnJoinChannel.Size = new System.Drawing.Size(80, 24);
			this.btnJoinChannel.Text = "Join";
			this.btnJoinChannel.Click += new System.EventHandler(this.btnJoinChannel_Click);
			// 
			// btnLeaveChannel
			// 
			this.btnLeaveChannel.Location = new System.Drawing.Point(622, 5);
			this.btnLeaveChannel.Name = "btnLeaveChannel";
			this.btnLeaveChannel.Size = new System.Drawing.Size(80, 24);
			this.btnLeaveChannel.Text = "Leave";
			this.btnLeaveChannel.Click += new System.EventHandler(this.btnLeaveChannel_Click);
			// 
			// pnlNetworksTop
			// 
			this.pnlNetworksTop.Controls.Add(this.txtIrcLink);
			this.pnlNetworksTop.Controls.Add(this.btnOpenIrcLink);
			this.pnlNetworksTop.Controls.Add(this.btnConnectNetwork);
			this.pnlNetworksTop.Controls.Add(this.btnDisconnectNetwork);
			this.pnlNetworksTop.Controls.Add(this.btnJoinChannel);
			this.pnlNetworksTop.Controls.Add(this.btnLeaveChannel);
			this.pnlNetworksTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlNetworksTop.Name = "pnlNetworksTop";
			this.pnlNetworksTop.Size = new System.Drawing.Size(700, 34);
			// 
			// gvNetworks
			// 
			this.gvNetworks.Dock = System.Windows.Forms.DockStyle.Left;
			this.gvNetworks.Name = "gvNetworks";
			this.gvNetworks.Size = new System.Drawing.Size(360, 400);
			this.gvNetworks.UseXPSelectionColors = true;
			this.gvNetworks.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gvNetworks_MouseUp);
			// 
			// lblNetworkStatus
			// 
			this.lblNetworkStatus.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblNetworkStatus.Name = "lblNetworkStatus";
			this.lblNetworkStatus.Size = new System.Drawing.Size(300, 36);
			this.lblNetworkStatus.Text = "Select a network.";
			// 
			// lblUsers
			// 
			this.lblUsers.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblUsers.Name = "lblUsers";
			this.lblUsers.Size = new System.Drawing.Size(300, 18);
			this.lblUsers.Text = "Users";
			// 
			// lstUsers
			// 
			this.lstUsers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstUsers.Name = "lstUsers";
			this.lstUsers.SelectedIndexChanged += new System.EventHandler(this.lstUsers_SelectedIndexChanged);
			// 
			// txtUserInfo
			// 
			this.txtUserInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.txtUserInfo.Multiline = true;
			this.txtUserInfo.Name = "txtUserInfo";
			this.txtUserInfo.ReadOnly = true;
			this.txtUserInfo.Size = new System.Drawing.Size(300, 70);
			// 
			// lblNotices
			// 
			this.lblNotices.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lblNotices.Name = "lblNotices";
			this.lblNotices.Size = new System.Drawing.Size(300, 18);
			this.lblNotices.Text = "Notices";
			// 
			// lstNotices
			// 
			this.lstNotices.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lstNotices.Name = "lstNotices";
			this.lstNotices.Size = new System.Drawing.Size(300, 95);
			// 
			// lblCaughtLinks
			// 
			this.lblCaughtLinks.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lblCaughtLinks.Name = "lblCaughtLinks";
			this.lblCaughtLinks.Size = new System.Drawing.Size(300, 18);
			this.lblCaughtLinks.Text = "IRC links caught from the clipboard";
			// 
			// lstCaughtLinks
			// 
			this.lstCaughtLinks.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lstCaughtLinks.Name = "lstCaughtLinks";
			this.lstCaughtLinks.Size = new System.Drawing.Size(300, 56);
			// 
			// pnlNetworkDetails
			// 
			this.pnlNetworkDetails.Controls.Add(this.lstUsers);
			this.pnlNetworkDetails.Controls.Add(this.lblUsers);
			this.pnlNetworkDetails.Controls.Add(this.lblNetworkStatus);
			this.pnlNetworkDetails.Controls.Add(this.txtUserInfo);
			this.pnlNetworkDetails.Controls.Add(this.lblNotices);
			this.pnlNetworkDetails.Controls.Add(this.lstNotices);
			this.pnlNetworkDetails.Controls.Add(this.lblCaughtLinks);
			this.pnlNetworkDetails.Controls.Add(this.lstCaughtLinks);
			this.pnlNetworkDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlNetworkDetails.DockPadding.Left = 6;
			this.pnlNetworkDetails.Name = "pnlNetworkDetails";
			// 
			// pnlNetworks
			// 
			this.pnlNetworks.Controls.Add(this.pnlNetworkDetails);
			this.pnlNetworks.Controls.Add(this.gvNetworks);
			this.pnlNetworks.Controls.Add(this.pnlNetworksTop);
			this.pnlNetworks.Name = "pnlNetworks";
			// 
			// tmrClipboard
			// 
			this.tmrClipboard.Interval = 1000;
			this.tmrClipboard.Tick += new System.EventHandler(this.tmrClipboard_Tick);
		}

		#region Startup and closing
		private void frmMain_ShownNetworks(object sender, EventArgs e)
		{
			// The profile is applied before any auto-connect, so connections use the current nick
			// and name.
			ApplyNetworkProfile();
			RefreshNetworks();
			if(settingsManager.Settings.ConnectToNetworksOnStartUp)
				networkManager.AutoConnectNetworks();
			tmrClipboard.Start();
		}

		/// <summary>
		/// Disconnects all networks and saves the server list (a list that cannot be written is reported).
		/// </summary>
		private void CloseNetworks()
		{
			// The timer is stopped first, so no tick can catch a link or prompt while the networks
			// are being closed.
			tmrClipboard.Stop();
			networkManager.DisconnectAllNetworks();
			if(!networkManager.servers.SaveServersList())
				MessageBox.Show(this, "The server list could not be saved to networks.xml.", "Networks", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Hands the profile on to the network manager (the profile can change while running).
		/// </summary>
		private void ApplyNetworkProfile()
		{
			Profile profile = profileManager.Profile;
			networkManager.DefaultNick = profile.DefaultNickName;
			networkManager.OtherNicks = profile.NickNames;
			networkManager.RealName = profile.UserName;
			networkManager.Email = profile.EmailAddress;
		}
		#endregion

		#region Networks view
		/// <summary>
		/// Coalesces the refreshes that socket threads ask for into one on the UI thread.
		/// </summary>
		private void QueueNetworksRefresh()
		{
			// At most one refresh is posted at a time; for example, five channel events before it
			// runs cause one refresh. BeginInvoke needs a live handle, hence the handle and
			// disposed checks.
			if(bNetworksRefreshPending || !IsHandleCreated || IsDisposed) return;
			bNetworksRefreshPending = true;
			BeginInvoke(new MethodInvoker(RefreshNetworks));
		}

		/// <summary>
		/// Brings the groups (one per network of the server list) and their channel items up to date.
		/// Groups and items are only added, never removed, and their text is updated.
		/// </summary>
		private void RefreshNetworks()
		{
			// The flag is cleared first, so an event arriving during this refresh queues another
			// one and is not lost.
			bNetworksRefreshPending = false;
			for(int i = 0; i < networkManager.servers.Count; i++)
			{
				ServerInfo sinfo = networkManager.servers[i];
				Network network = networkManager.Networks[sinfo.Name];
				// Group i stands for server i. A group is created only when there are more servers
				// than groups, so 3 groups and 4 servers adds a group for server 3.
				if(gvNetworks.Groups.Count <= i)
				{
					Group group = new Group(sinfo.Name);
					gvNetworks.Groups.Add(group);
					group.Expanded = true;
					htNetworkGroups[group] = sinfo.Name;
				}
				// An example title is "name (host:port) - connected", where connected means the
				// manager's Networks has an entry for the name.
				string title = sinfo.Name + " (" + sinfo.Host + ":" + sinfo.Port + ") - " + (network != null ? "connected" : "not connected");
				Group g = gvNetworks.Groups[i];
				// Title and Text are reassigned only when the text differs.
				if(g.Text != title)
				{
					g.Title = title;
					g.Text = title;
				}

				// Listed channels come first, then joined ones. A channel in both lists maps to
				// the same key, so it keeps one item.
				foreach(ChannelInfo cinfo in sinfo.Channels)
					UpdateChannelItem(i, sinfo.Name, cinfo.Channel, network);
				if(network != null)
				{
					for(int c = 0; c < network.Channels.Count; c++)
						UpdateChannelItem(i, sinfo.Name, network.Channels[c].Name, network);
				}
			}
			// The view is repainted once after all groups and items are updated.
			gvNetworks.Invalidate();
			ShowNetworkStatus();
			ShowChannelUsers();
		}

		private void UpdateChannelItem(int groupindex, string network, string channel, Network n)
		{
			// This text is used when the network is not connected or the channel is not joined
			// there.
			string text = channel + "  (not joined)";
			Channel ch = n != null ? n.Channels[channel] : null;
			if(ch != null)
			{
				// For example "#a  12 users  - topic". The topic part is left out when the title
				// is empty.
				text = channel + "  " + ch.Users.Count + " users";
				if(ch.Title != "") text += "  - " + ch.Title;
			}

			// The key is network and channel joined by a newline. The as cast gives null when
			// there is no item yet.
			Item item = htItemsByChannel[network + "\n" + channel] as Item;
			if(item == null)
			{
				// A new item goes into group groupindex and is recorded in both tables.
				item = new Item(text, -1, groupindex);
				gvNetworks.Items.Add(item);
				htItemsByChannel[network + "\n" + channel] = item;
				htChannelItems[item] = new string[]{network, channel};
			}
			else if(item.Text != text)
			{
				item.Text = text;
			}
			item.ToolTipText = text;
			// The item widens to the control only as far as its (new) text needs.
			Graphics g = gvNetworks.CreateGraphics();
			// The width is measured with the control's own Graphics, which is disposed straight
			// after.
			item.TextWidth = (int)g.MeasureString(text, item.Font).Width;
			g.Dispose();
			// The width runs from the item's left edge to 20 pixels short of the control's right
			// edge. A 360-wide control with the item at X 30 gives 310.
			item.WidthOffset = gvNetworks.Width - item.Bounds.X - 20;
		}

		private void gvNetworks_MouseUp(object sender, MouseEventArgs e)
		{
			if(gvNetworks.SelectedItem != null)
			{
				// Every item comes from UpdateChannelItem, so each selected item has an entry
				// here.
				string[] nc = (string[])htChannelItems[gvNetworks.SelectedItem];
				strSelectedNetwork = nc[0];
				strSelectedChannel = nc[1];
			}
			else if(gvNetworks.SelectedGroup != null)
			{
				strSelectedNetwork = (string)htNetworkGroups[gvNetworks.SelectedGroup];
				strSelectedChannel = null;
			}
			else return;

			networkManager.ReceiveNetworkNotifications(strSelectedNetwork);
			ShowNetworkStatus();
			ShowChannelUsers();
		}

		/// <summary>
		/// Shows the selected network's traffic and connected time.
		/// </summary>
		private void ShowNetworkStatus()
		{
			if(strSelectedNetwork == null) return;
			// A disconnected network shows one short line instead of traffic figures.
			if(!networkManager.CheckIfNetworkIsConnected(strSelectedNetwork))
			{
				lblNetworkStatus.Text = strSelectedNetwork + ": not connected";
				return;
			}
			long totalrec, currentrec, totalsent, currentsent;
			networkManager.GetNetworkBytesStatus(strSelectedNetwork, out totalrec, out currentrec, out totalsent, out currentsent);
			lblNetworkStatus.Text = strSelectedNetwork + ": connected for " + networkManager.GetNetworkDuration(strSelectedNetwork)
				+ "\nReceived " + totalrec + " bytes, sent " + totalsent + " bytes, "
				+ networkManager.GetJoinedChannelsOnNetwork(strSelectedNetwork) + " channels joined";
		}

		/// <summary>
		/// Lists the users of the selected channel.
		/// </summary>
		private void ShowChannelUsers()
		{
			ArrayList nicks = new ArrayList();
			Network n = strSelectedNetwork != null ? networkManager.Networks[strSelectedNetwork] : null;
			Channel ch = (n != null && strSelectedChannel != null) ? n.Channels[strSelectedChannel] : null;
			if(ch != null)
			{
				for(int i = 0; i < ch.Users.Count; i++)
				{
					User u = ch.Users[i];
					// Null entries in the user list are skipped.
					if(u == null) continue;
					// Ops get an "@" prefix and voiced users a "+" prefix. Sorting happens on the
					// prefixed text.
					nicks.Add((u.Mode == User.UserMode.OP ? "@" : u.Mode == User.UserMode.VOICE ? "+" : "") + u.Nick);
				}
				nicks.Sort();
			}
			lblUsers.Text = ch != null ? "Users in " + ch.Name + " (" + nicks.Count + ")" + (ch.Title != "" ? ": " + ch.Title : "") : "Users";

			// The selection is restored by text after the rebuild. A user who has left the channel
			// ends up with no selection.
			object selected = lstUsers.SelectedItem;
			// BeginUpdate and EndUpdate keep the list from repainting once per added nick.
			lstUsers.BeginUpdate();
			lstUsers.Items.Clear();
			foreach(string nick in nicks)
				lstUsers.Items.Add(nick);
			if(selected != null && lstUsers.Items.Contains(selected))
				lstUsers.SelectedItem = selected;
			lstUsers.EndUpdate();
		}

		private void lstUsers_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(lstUsers.SelectedItem == null || strSelectedNetwork == null) return;
			// The mode prefixes are stripped, so "@bob" becomes "bob".
			string nick = ((string)lstUsers.SelectedItem).TrimStart('@', '+');
			// Restoring the selection in ShowChannelUsers raises this event again; this check
			// stops a repeat WHOIS for the nick already shown.
			if(txtUserInfo.Text.StartsWith(nick + ":")) return;
			txtUserInfo.Text = nick + ":";
			// Sends WHOIS; the replies arrive through the manager's WHOIS events.
			bool online = networkManager.GetUserInfo(strSelectedNetwork, nick, true, true);
			// The line chosen depends only on GetUserInfo's return value. Later WHOIS lines are
			// appended under it.
			AppendUserInfo(online ? "online in a joined channel" : "not seen in a joined channel");
		}

		private void AppendUserInfo(string text)
		{
			txtUserInfo.AppendText("\r\n" + text);
		}
		#endregion

		#region Page actions
		private void btnOpenIrcLink_Click(object sender, EventArgs e)
		{
			string link = txtIrcLink.Text.Trim();
			if(!link.StartsWith("irc://") || link.Length <= 6) return;
			// The profile is applied before any connection the link may start.
			ApplyNetworkProfile();
			networkManager.ProcessIrcLink(link);
			// This runs on the UI thread, so the view is refreshed directly rather than queued.
			RefreshNetworks();
		}

		private void btnConnectNetwork_Click(object sender, EventArgs e)
		{
			// Connect works with either a group or a channel item selected, since both set the
			// network.
			if(strSelectedNetwork == null) return;
			ApplyNetworkProfile();
			networkManager.ConnectNetwork(strSelectedNetwork);
		}

		private void btnDisconnectNetwork_Click(object sender, EventArgs e)
		{
			if(strSelectedNetwork != null) networkManager.DisconnectNetwork(strSelectedNetwork);
		}

		private void btnJoinChannel_Click(object sender, EventArgs e)
		{
			// Join needs a channel item selected, not just a group.
			if(strSelectedNetwork == null || strSelectedChannel == null) return;
			ApplyNetworkProfile();
			networkManager.JoinChannel(strSelectedNetwork, strSelectedChannel);
		}

		private void btnLeaveChannel_Click(object sender, EventArgs e)
		{
			if(strSelectedNetwork != null && strSelectedChannel != null)
				networkManager.LeaveChannel(strSelectedNetwork, strSelectedChannel);
		}

		/// <summary>
		/// Catches irc:// links copied to the clipboard: each is kept, and added to the server list
		/// as the settings say.
		/// </summary>
		private void tmrClipboard_Tick(object sender, EventArgs e)
		{
			Settings settings = settingsManager.Settings;
			if(!settings.MonitorClipboardForIRCLinks) return;

			string text = "";
			// Reading the clipboard can throw, for example while another program holds it. The
			// tick is then skipped and the next one tries again.
			try { text = Clipboard.GetText().Trim(); }
			catch { return; }
			if(text == strLastClipboardText || !text.StartsWith("irc://")) return;
			strLastClipboardText = text;

			networkLinks.Add(new NetworkLink(text, DateTime.Now));
			lstCaughtLinks.Items.Add(DateTime.Now.ToShortTimeString() + "  " + text);

			// Every caught link is recorded above. It goes to the networks only for AddAndConnect
			// or AutomaticallyAdd, or for Prompt when the user answers Yes. Any other setting
			// stops here.
			bool add = settings.WhenIrcLinksAreCaught == Settings.WhenIRCLinksAreCaught.AddAndConnect
				|| settings.WhenIrcLinksAreCaught == Settings.WhenIRCLinksAreCaught.AutomaticallyAdd;
			if(settings.WhenIrcLinksAreCaught == Settings.WhenIRCLinksAreCaught.Prompt)
			{
				// The timer keeps ticking during the modal message box's loop. Stopping it keeps a
				// newly copied link from opening a second prompt.
				tmrClipboard.Stop();
				add = MessageBox.Show(this, "Add " + text + " to the networks?", "IRC link", MessageBoxButtons.YesNo) == DialogResult.Yes;
				tmrClipboard.Start();
			}
			if(!add) return;

			ApplyNetworkProfile();
			// The flag is false only for AutomaticallyAdd; it is true for AddAndConnect and for a
			// Yes to the prompt. It is set back to true afterwards, so later calls such as the
			// Open link button see it true.
			networkManager.ConnectNetworkOnAdd = settings.WhenIrcLinksAreCaught != Settings.WhenIRCLinksAreCaught.AutomaticallyAdd;
			networkManager.ProcessIrcLink(text);
			networkManager.ConnectNetworkOnAdd = true;
			RefreshNetworks();
		}
		#endregion

		#region Network manager events (socket and timer threads)
		/// <summary>
		/// These four handlers run on manager threads and only queue a refresh.
		/// </summary>
		private void networkManager_NetworkChanged(object sender, Network.NetworkEventArgs e)
		{
			QueueNetworksRefresh();
		}

		private void networkManager_ChannelChanged(Channel channel)
		{
			QueueNetworksRefresh();
		}

		private void networkManager_UserChanged(User user)
		{
			QueueNetworksRefresh();
		}

		private void networkManager_OnServerAdded(ServerInfo sinfo)
		{
			QueueNetworksRefresh();
		}

		private void networkManager_OnNoticeRecieved(Notice notice)
		{
			AddNoticeLine(notice.Time.ToShortTimeString() + "  " + notice.Network + "  " + notice.Sender + ": " + notice.Message);
		}

		private void networkManager_OnNetworkErrorOccured(object sender, Network.NetworkErrorEventArgs e)
		{
			AddNoticeLine(DateTime.Now.ToShortTimeString() + "  " + e.Network + "  error: " + e.Error.Message);
		}

		private void AddNoticeLine(string line)
		{
			// Without a live handle BeginInvoke cannot post, so lines arriving before Shown or
			// after disposal are dropped.
			if(!IsHandleCreated || IsDisposed) return;
			BeginInvoke(new AddTextHandler(lstNotices_AddLine), new object[]{line});
		}

		private delegate void AddTextHandler(string text);

		private void lstNotices_AddLine(string line)
		{
			lstNotices.Items.Add(line);
			// Moving TopIndex to the last line keeps the newest notice in view.
			lstNotices.TopIndex = lstNotices.Items.Count - 1;
		}

		private void networkManager_OnNetworkStatus(object sender, Network.NetworkEventArgs e)
		{
			// Traffic and duration ticks for networks other than the selected one are ignored.
			if(e.Network != strSelectedNetwork || !IsHandleCreated || IsDisposed) return;
			BeginInvoke(new MethodInvoker(ShowNetworkStatus));
		}

		private void AddUserInfoLine(string line)
		{
			if(!IsHandleCreated || IsDisposed) return;
			// Posting to AppendUserInfo puts each WHOIS reply on its own line under the nick line
			// started in lstUsers_SelectedIndexChanged.
			BeginInvoke(new AddTextHandler(AppendUserInfo), new object[]{line});
		}

		private void networkManager_ErrorNoSuchNick(object sender, Network.ErrorNoSuchNickEventArgs e)
		{
			AddUserInfoLine(e.ErrorNoSuchNick.Nick + ": no such nick");
		}

		private void networkManager_ReplyWhoIsIdle(object sender, Network.ReplyWhoIsIdleEventArgs e)
		{
			AddUserInfoLine("idle " + e.ReplyWhoIsIdle.SecondsIdle + " s, signed on " + e.ReplyWhoIsIdle.SignOnTime);
		}

		private void networkManager_ReplyWhoIsChannels(object sender, Network.ReplyWhoIsChannelsEventArgs e)
		{
			// The channel names are joined with single spaces onto one line.
			AddUserInfoLine("channels: " + String.Join(" ", e.ReplyWhoIsChannels.Channels));
		}

		private void networkManager_ReplyEndOfWhoIs(object sender, Network.ReplyEndOfWhoIsEventArgs e)
		{
			AddUserInfoLine("(end of WHOIS " + e.ReplyEndOfWhoIs.Nick + ")");
		}

		private void networkManager_UserInformationNotValid(object sender, EventArgs e)
		{
			// This goes to the notices list, since it concerns the whole profile rather than one
			// user.
			AddNoticeLine(DateTime.Now.ToShortTimeString() + "  the profile needs a nick, other nicks, a name and an email to connect");
		}
		#endregion
	}
}
