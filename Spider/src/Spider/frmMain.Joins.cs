/*
 * Joins the download, network and bot managers: each handler here catches one manager's event and
 * passes its data on to another manager. Every event handler packs its data into an object array
 * and hands it to OnUIThread with a worker method. That worker unpacks the array by position and
 * calls the manager. InitializeJoins subscribes all the handlers and gives five lists their tool
 * tips. Each call adds another full set of subscriptions, so it is meant to run once, after the
 * managers and lists exist.
 */
using System;
using System.IO;
using NetworkHandler;
using DownloadHandler;
using FserveHandler;
using XDCCHandler;
using Spider.Components;

namespace Spider
{
	/// <summary>
	/// Joins between the managers: what one raises, another acts on. Events come on socket and
	/// timer threads; every call into a manager is made on the UI thread.
	/// </summary>
	public partial class frmMain
	{
		/// <summary>
		/// One signature for every worker: any number of values fit in the single array, and the
		/// worker casts each element back by its position.
		/// </summary>
		private delegate void CallInvoker(object[] args);

		/// <summary>
		/// Runs a join on the UI thread.
		/// </summary>
		private void OnUIThread(CallInvoker call, params object[] args)
		{
			// BeginInvoke queues the call on the form's thread and returns at once, so the raising
			// thread never waits. BeginInvoke spreads its array over the delegate's parameters, so
			// args is wrapped in another array to arrive whole as the one parameter. Unwrapped,
			// the two nicks of a nick change would be two arguments for a one-parameter delegate.
			// On the UI thread the worker runs at once instead of being queued.
			if(this.InvokeRequired)
				this.BeginInvoke(call, new object[] {args});
			else
				call(args);
		}

		/// <summary>
		/// Needs downloadManager, networkManager, xdccBotManager and the five list views built
		/// first, since it subscribes to their events and hands the lists to AttachToolTip.
		/// </summary>
		private void InitializeJoins()
		{
			// Downloads ask the networks for packs, resumes and queue removals
			downloadManager.OnDCCFileTransferRequest += new DownloadManager.DCCFileTransferRequestEventHandler(downloadManager_OnDCCFileTransferRequest);
			downloadManager.OnDCCFileTransferRequestResume += new DownloadManager.DCCFileTransferRequestResumeEventHandler(downloadManager_OnDCCFileTransferRequestResume);
			downloadManager.RemoveRemoteQueue += new DownloadManager.RemoveRemoteQueueHandler(downloadManager_RemoveRemoteQueue);
			downloadManager.HistoryAdded += new HistoryEventHandler(downloadManager_HistoryAdded);

			// The networks hand DCC offers and the bots' notices to the downloads
			networkManager.OnDCCFileSendMessage += new Network.NetworkDCCFileSendMessageEventHandler(networkManager_OnDCCFileSendMessage);
			networkManager.OnDCCFileAcceptMessage += new Network.NetworkDCCFileAcceptMessageEventHandler(networkManager_OnDCCFileAcceptMessage);
			networkManager.OnXDCCFileSendNotice += new Network.NetworkXDCCFileSendNoticeEventHandler(networkManager_OnXDCCFileSendNotice);
			networkManager.OnXDCCRemotelyQueuedNotice += new Network.NetworkXDCCRemotelyQueuedNoticeEventHandler(networkManager_OnXDCCRemotelyQueuedNotice);
			networkManager.OnXDCCAlreadyQueuedNotice += new Network.NetworkXDCCQueueStatusEventHandler(networkManager_OnXDCCAlreadyQueuedNotice);
			networkManager.OnXDCCTooManyTransfersNotice += new Network.NetworkXDCCQueueStatusEventHandler(networkManager_OnXDCCTooManyTransfersNotice);
			// One join event feeds both the bot manager and the download manager; see
			// ProcessUserJoinMessage.
			networkManager.OnUserJoined += new UserEventHandler(networkManager_OnUserJoined);

			// Bots come from the channels' ads and follow their users; their packs go to the database
			networkManager.OnXDCCBotAdReceived += new Network.NetworkXDCCAdMessageReceivedHandler(networkManager_OnXDCCBotAdReceived);
			networkManager.OnUserQuit += new UserEventHandler(networkManager_OnUserQuit);
			networkManager.OnUserNickChanged += new UserEventHandler(networkManager_OnUserNickChanged);
			// AnalyzeNewPack is subscribed directly, without OnUIThread, so it runs on whichever
			// thread raises OnXDCCBotPackAdded.
			xdccBotManager.OnXDCCBotPackAdded += new XDCCBot.XDCCBotEventHandler(AnalyzeNewPack);

			// The lists show an item's ToolTip when the pointer rests on it
			AttachToolTip(lvBots);
			// The first AttachToolTip call creates the tool tip control and timer; all five lists
			// then share them.
			AttachToolTip(lvPacks);
			AttachToolTip(lvTransfers);
			AttachToolTip(lvFServes);
			AttachToolTip(lvSearchResults);
		}

		#region Networks to bots
		private void networkManager_OnXDCCBotAdReceived(object sender, Network.XDCCAdReceivedEventArgs e)
		{
			// The event args go as a single value, so the worker finds them in args[0].
			OnUIThread(new CallInvoker(ProcessXDCCAdMessage), e);
		}

		private void ProcessXDCCAdMessage(object[] args)
		{
			Network.XDCCAdReceivedEventArgs e = (Network.XDCCAdReceivedEventArgs)args[0];
			// The setting is read when the queued call runs, not when the ad arrived. Ads still
			// waiting in the queue are dropped once it is turned off.
			if(settingsManager.Settings.ListenForPacketAdvertisements)
				xdccBotManager.ProcessXDCCAdMessage(e.Nick, e.Network, e.XDCCAd);
		}

		private void networkManager_OnUserQuit(User u)
		{
			// Only the nick crosses to the UI thread, not the User object.
			OnUIThread(new CallInvoker(ProcessUserQuitMessage), u.Nick);
		}

		private void ProcessUserQuitMessage(object[] args)
		{
			xdccBotManager.ProcessUserQuitMessage((string)args[0]);
		}

		private void networkManager_OnUserNickChanged(User u)
		{
			// Order matters: CheckNickForChange takes args[0] as the old nick and args[1] as the
			// new one.
			OnUIThread(new CallInvoker(CheckNickForChange), u.OldNick, u.Nick);
		}

		private void CheckNickForChange(object[] args)
		{
			xdccBotManager.CheckNickForChange((string)args[0], (string)args[1]);
		}

		/// <summary>
		/// A new pack is a packet seen: the database learns of it, a running search looks at it when
		/// the database did not have it (a stored one was listed from there), and an active filter
		/// looks at it (the channel of an XDCC ad is not known).
		/// </summary>
		private void AnalyzeNewPack(Pack pack)
		{
			// The bot's speeds and network come from pack.Owner, so a pack must have an owner
			// here.
			PacketInfo packet = new PacketInfo(pack.PackTitle, pack.PackSize, pack.PackNumber, pack.Downloads, pack.Owner.Nick, "", pack.Owner.Network, pack.Owner.MaxSpeed, pack.Owner.MinSpeed, pack.Owner.RecordSpeed);
			// The search sees the packet only when both hold: AnalyzePacket returns -1 and a
			// search is active. FilterNewPack runs whatever either result is.
			if(dbm.AnalyzePacket(packet) == -1 && searchManager.IsActive)
				searchManager.AnalyzePacket(packet);
			FilterNewPack(pack);
		}
		#endregion

		#region Downloads to networks
		private void downloadManager_OnDCCFileTransferRequest(object sender, DownloadManager.DCCFileTransferRequestEventArgs e)
		{
			OnUIThread(new CallInvoker(RequestTransfer), e.TransferRequest);
		}

		private void RequestTransfer(object[] args)
		{
			DCCFileTransfer t = (DCCFileTransfer)args[0];
			// XDCC requests go to the network by pack number and TransferID; every other server
			// type is taken as an fserve.
			if(t.ServerType == SERVER_TYPE.XDCC)
				networkManager.RequestXDCCPack(t.Nick, t.Network, t.Pack, t.TransferID);
			else
			{
				// With no open browser for this nick and network, the request is dropped and
				// nothing is raised back to the download manager.
				FServeBrowser browser = FindFServeBrowser(t.Nick, t.Network);
				if(browser != null)
					browser.GetFile(t.ServerDirectory, t.Title);
			}
		}

		private void downloadManager_OnDCCFileTransferRequestResume(object sender, DownloadManager.DCCFileTransferRequestResumeEventArgs e)
		{
			OnUIThread(new CallInvoker(ResumeTransfer), e);
		}

		private void ResumeTransfer(object[] args)
		{
			DownloadManager.DCCFileTransferRequestResumeEventArgs e = (DownloadManager.DCCFileTransferRequestResumeEventArgs)args[0];
			// Arguments go in the order network, message, nick, ID, not the order of the event's
			// fields.
			networkManager.ResumeXDCCPack(e.ResumeNetwork, e.ResumeMessage, e.ResumeNick, e.ResumeID);
		}

		private void downloadManager_RemoveRemoteQueue(object sender, DownloadManager.RemoveRemoteQueueEventArgs e)
		{
			OnUIThread(new CallInvoker(RemoveRemoteQueue), e);
		}

		private void RemoveRemoteQueue(object[] args)
		{
			DownloadManager.RemoveRemoteQueueEventArgs e = (DownloadManager.RemoveRemoteQueueEventArgs)args[0];
			// TID tells the network which remote queue entry to remove for this nick.
			networkManager.RemoveRemoteQueue(e.Nick, e.Network, e.TID);
		}

		/// <summary>
		/// A finished transfer is kept as a downloaded packet, so the filter knows it.
		/// </summary>
		private void downloadManager_HistoryAdded(History h)
		{
			OnUIThread(new CallInvoker(AddDownloadedPacket), h);
		}

		private void AddDownloadedPacket(object[] args)
		{
			History h = (History)args[0];
			// When the file is no longer at its stored location, the packet is recorded with size
			// 0 rather than failing.
			FileInfo file = new FileInfo(h.Location + "\\" + h.File);
			dbm.AddDownloadedPacket(h.Title, h.File, file.Exists ? file.Length : 0, h.Nick, h.AverageSpeed);
		}
		#endregion

		#region Networks to downloads
		private void networkManager_OnDCCFileSendMessage(object sender, Network.DCCFileSendMessageEventArgs e)
		{
			OnUIThread(new CallInvoker(StartDCCFileTransfer), e);
		}

		private void StartDCCFileTransfer(object[] args)
		{
			Network.DCCFileSendMessageEventArgs e = (Network.DCCFileSendMessageEventArgs)args[0];
			downloadManager.StartDCCFileTransfer(e.Nick, e.FileName, e.IP, e.Port, e.FileSize, e.Network, e.TID);
		}

		private void networkManager_OnDCCFileAcceptMessage(object sender, Network.DCCFileAcceptMessageEventArgs e)
		{
			OnUIThread(new CallInvoker(ProcessDCCFileAccept), e);
		}

		private void ProcessDCCFileAccept(object[] args)
		{
			Network.DCCFileAcceptMessageEventArgs e = (Network.DCCFileAcceptMessageEventArgs)args[0];
			downloadManager.ProcessDCCFileAccept(e.Nick, e.FileName, e.Port, e.ResumePoint, e.Network, e.TID);
		}

		private void networkManager_OnXDCCFileSendNotice(object sender, Network.XDCCFileSendNoticeEventArgs e)
		{
			OnUIThread(new CallInvoker(ProcessXDCCFileSendNotice), e);
		}

		private void ProcessXDCCFileSendNotice(object[] args)
		{
			Network.XDCCFileSendNoticeEventArgs e = (Network.XDCCFileSendNoticeEventArgs)args[0];
			downloadManager.ProcessXDCCFileSendNotice(e.Nick, e.PackNunmber, e.Size, e.IsResumable, e.Message, e.TID);
		}

		private void networkManager_OnXDCCRemotelyQueuedNotice(object sender, Network.XDCCRemotelyQueuedNoticeEventArgs e)
		{
			OnUIThread(new CallInvoker(ProcessXDCCRemotelyQueuedNotice), e);
		}

		private void ProcessXDCCRemotelyQueuedNotice(object[] args)
		{
			Network.XDCCRemotelyQueuedNoticeEventArgs e = (Network.XDCCRemotelyQueuedNoticeEventArgs)args[0];
			downloadManager.ProcessXDCCRemotelyQueuedNotice(e.Nick, e.Network, e.TID);
		}

		private void networkManager_OnXDCCAlreadyQueuedNotice(object sender, Network.XDCCFileQueueNoticeEventArgs e)
		{
			OnUIThread(new CallInvoker(ProcessXDCCAlreadyQueuedNotice), e);
		}

		private void ProcessXDCCAlreadyQueuedNotice(object[] args)
		{
			Network.XDCCFileQueueNoticeEventArgs e = (Network.XDCCFileQueueNoticeEventArgs)args[0];
			downloadManager.ProcessXDCCAlreadyQueuedNotice(e.Nick, e.Network, e.TID);
		}

		private void networkManager_OnXDCCTooManyTransfersNotice(object sender, Network.XDCCFileQueueNoticeEventArgs e)
		{
			OnUIThread(new CallInvoker(ProcessXDCCTooManyTransfersNotice), e);
		}

		private void ProcessXDCCTooManyTransfersNotice(object[] args)
		{
			Network.XDCCFileQueueNoticeEventArgs e = (Network.XDCCFileQueueNoticeEventArgs)args[0];
			downloadManager.ProcessXDCCTooManyTransfersNotice(e.Nick, e.Network, e.TID);
		}

		/// <summary>
		/// A user who joins may be a bot coming back, or the source of a waiting transfer.
		/// </summary>
		private void networkManager_OnUserJoined(User u)
		{
			OnUIThread(new CallInvoker(ProcessUserJoinMessage), u.Nick);
		}

		private void ProcessUserJoinMessage(object[] args)
		{
			// The bot manager hears of the join before the download manager, both on the same
			// UI-thread call with the same nick.
			xdccBotManager.ProcessUserJoinedMessage((string)args[0]);
			downloadManager.ProcessUserJoinMessage((string)args[0]);
		}
		#endregion
	}
}
