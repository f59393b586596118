/*
 * Tracks DCC file transfers that are waiting or running, and keeps two lists that are saved to
 * disk: queue entries in Queues.xml and history entries in History.xml, each read against a schema
 * embedded in the assembly. Callers pass in chat events such as file requests, XDCC notices, DCC
 * SEND and accept replies, and user joins. Each event is matched to a live transfer by transfer
 * id, or by nick with title or network, and the transfer is told to request, start, resume or mark
 * itself queued. Transfers report back through their own events. A status change rewrites the
 * transfer's queue row. A completion moves the entry into history, adds to the totals and requests
 * the next locally queued transfer. Load has to run before the collections append to their files,
 * and the outward events pass all of this on to the caller.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using System.Data;

namespace DownloadHandler
{
	/// <summary>
	/// Holds the live DCCFileTransfer objects and two id lists, and keeps the QueueCollection and
	/// HistoryCollection in step with their XML files. Most public methods find a live transfer by
	/// id or by nick and then call one method on it.
	/// </summary>
	public class DownloadManager
	{
		public delegate void DCCFileTransferAddedEventHandler(object sender, DCCFileTransferAddedEventArgs e);
		public delegate void DCCFileTransferRequestEventHandler(object sender, DCCFileTransferRequestEventArgs e);
		public delegate void DCCFileTransferRequestResumeEventHandler(object sender, DCCFileTransferRequestResumeEventArgs e);
		public delegate void DCCFileTransferStatusChangeEventHandler(object sender, DCCFileTransferStatusChangeEventArgs e);
		public delegate void DCCUnauthorizedFileTransferEventHandler(object sender, DCCUnauthoirzedFileTransferEventArgs e);

		public delegate void RequestTimeOutEventHandler(object sender, RequestTimeOutEventArgs e);
		public delegate void RemoveRemoteQueueHandler(object sender, RemoveRemoteQueueEventArgs e);

		/// <summary>
		/// Each event has an explicit add and remove over a private delegate field. The class calls
		/// that field directly, so every raise checks it for null first.
		/// </summary>
		private DCCFileTransferRequestEventHandler fileTransferRequestHandler;
		public event DCCFileTransferRequestEventHandler OnDCCFileTransferRequest
		{
			add
			{
				fileTransferRequestHandler += value;
			}
			remove
			{
				fileTransferRequestHandler -= value;
			}
		}

		private DCCFileTransferRequestResumeEventHandler fileTransferRequestResumeHandler;
		public event DCCFileTransferRequestResumeEventHandler OnDCCFileTransferRequestResume
		{
			add
			{
				fileTransferRequestResumeHandler += value;
			}
			remove
			{
				fileTransferRequestResumeHandler -= value;
			}
		}

		private DCCFileTransferAddedEventHandler fileTransferAddedHandler;
		public event DCCFileTransferAddedEventHandler OnDCCFileTransferAdded
		{
			add
			{
				fileTransferAddedHandler += value;
			}
			remove
			{
				fileTransferAddedHandler -= value;
			}
		}
	
		private DCCFileTransferStatusChangeEventHandler fileTransferStatusChangeHandler;
		public event DCCFileTransferStatusChangeEventHandler OnDCCFileTransferStatusChange
		{
			add
			{
				fileTransferStatusChangeHandler += value;
			}
			remove
			{
				fileTransferStatusChangeHandler -= value;
			}
		}

		private DCCUnauthorizedFileTransferEventHandler unauthorizedFileTransferHandler;
		public event DCCUnauthorizedFileTransferEventHandler OnDCCUnauthorizedFileTransfer
		{
			add
			{
				unauthorizedFileTransferHandler += value;
			}
			remove
			{
				unauthorizedFileTransferHandler -= value;
			}
		}

		/// <summary>
		/// Raised with the completed transfer's title string as sender, not this manager, and with
		/// empty EventArgs.
		/// </summary>
		private EventHandler fileTransferCompleteHandler;
		public event EventHandler OnDCCFileTransferComplete
		{
			add
			{
				fileTransferCompleteHandler += value;
			}
			remove
			{
				fileTransferCompleteHandler -= value;
			}
		}

		/// <summary>
		/// Raised by history_OnHistoryAdded after its file append. The append is skipped before
		/// Load has finished, but the event is still raised.
		/// </summary>
		private HistoryEventHandler historyAddedHandler;
		public event HistoryEventHandler HistoryAdded
		{
			add
			{
				historyAddedHandler += value;
			}
			remove
			{
				historyAddedHandler -= value;
			}
		}

		private HistoryEventHandler historyRemovedHandler;
		public event HistoryEventHandler HistoryRemoved
		{
			add
			{
				historyRemovedHandler += value;
			}
			remove
			{
				historyRemovedHandler -= value;
			}
		}

		/// <summary>
		/// Raised by queues_OnQueueAdded, including for entries added before bInitialized is set.
		/// </summary>
		private QueueEventHandler queueAddedHandler;
		public event QueueEventHandler QueueAdded
		{
			add
			{
				queueAddedHandler += value;
			}
			remove
			{
				queueAddedHandler -= value;
			}
		}

		/// <summary>
		/// Raised from queues_OnQueueRemoved only while autoQueueClear is true. ClearCompleted, and
		/// RemoveQueue for an unknown id, raise it directly with a Queue that carries only its ID.
		/// </summary>
		private QueueEventHandler queueRemovedHandler;
		public event QueueEventHandler QueueRemoved
		{
			add
			{
				queueRemovedHandler += value;
			}
			remove
			{
				queueRemovedHandler -= value;
			}
		}

		/// <summary>
		/// Raised when a transfer reports that its request timed out, with that transfer's nick,
		/// network and id.
		/// </summary>
		private RequestTimeOutEventHandler requestTimeOutHandler;
		public event RequestTimeOutEventHandler RequestTimeOut
		{
			add
			{
				requestTimeOutHandler += value;
			}
			remove
			{
				requestTimeOutHandler -= value;
			}
		}

		/// <summary>
		/// Raised when a transfer asks to be taken off the remote server's queue, with its nick,
		/// network and id.
		/// </summary>
		private RemoveRemoteQueueHandler removeRemoteQueueHandler;
		public event RemoveRemoteQueueHandler RemoveRemoteQueue
		{
			add
			{
				removeRemoteQueueHandler += value;
			}
			remove
			{
				removeRemoteQueueHandler -= value;
			}
		}

		/// <summary>
		/// The three intervals hold the configured values multiplied by 1000. For example, 30
		/// becomes 30000. They are copied into each transfer when it is created or loaded.
		/// </summary>
		private int intMaximumDownloads, intReconnectInterval, intConnectInterval, intRequestInterval;
		private QueueCollection queues;
		public HistoryCollection History
		{
			get
			{
				return this.history;
			}
		}
		private HistoryCollection history;
		public QueueCollection Queues
		{
			get
			{
				return this.queues;
			}
		}
		/// <summary>
		/// Read only in ProcessFileRequest. Raising it does not request any waiting transfer by
		/// itself.
		/// </summary>
		public int MaximumDownloads
		{
			get
			{
				return this.intMaximumDownloads;
			}
			set
			{
				this.intMaximumDownloads = value;
			}
		}
		/// <summary>
		/// Passed to every new or loaded transfer as its local folder.
		/// </summary>
		private string strDownloadFolder;

		/// <summary>
		/// While true, removing a queue entry raises QueueRemoved and CancelTransfer also drops the
		/// queue entry. OnFileTransferComplete turns it off around AddToHistory, and RemoveQueue
		/// turns it on. Both put the old value back afterwards.
		/// </summary>
		private bool autoQueueClear = true;

		/// <summary>
		/// Live transfers, filled by ProcessFileRequest and LoadQueues. An entry leaves this list
		/// on completion, in RemoveQueue and in ClearCompleted.
		/// </summary>
		private ArrayList arrTransferQueue = new ArrayList();
		/// <summary>
		/// Ids that this manager has called RequestFile on. CheckQueuedTransfers skips them, and
		/// OnFileTransferComplete removes the finished id.
		/// </summary>
		private ArrayList arrRequestedTransfers = new ArrayList();
		private ArrayList arrTransfersRequestedOnJoin = new ArrayList();

		/// <summary>
		/// The all-time totals and the today totals are rebuilt from History.xml in LoadHistory and
		/// then raised by every completion. The today pair is never reset after load.
		/// </summary>
		private int intTotalFilesTransfered = 0;
		private long lTotalBytesTransfered = 0;

		private int intTotalFilesTransferedToday = 0;
		private long lTotalBytesTransferedToday = 0;

		/// <summary>
		/// Relative paths, so both files are resolved against the process's current working
		/// directory.
		/// </summary>
		private string strQueueLocation = "Queues.xml", strHistoryLocation = "History.xml";

		/// <summary>
		/// Names of embedded resources. If a resource is missing, the matching load, add, update
		/// and remove methods skip all file work.
		/// </summary>
		private string strQueueSchemaResource = "Spider.Components.DownloadManager.Queues.xsd";
		private string strHistorySchemaResource = "Spider.Components.DownloadManager.History.xsd";

		/// <summary>
		/// Set only by Load, after both files have been read. While it is false, the add handlers
		/// do not append to the XML files.
		/// </summary>
		private bool bInitialized = false;

		// Transfers end on their own socket threads: one completion, and one read-change-write of a
		// file, at a time.
		private object objQueueFileLock = new object(), objHistoryFileLock = new object(), objCompleteLock = new object();

		/// <summary>
		/// The three intervals are multiplied by 1000, in the same way as ApplySettingsChanges.
		/// </summary>
		public DownloadManager(string downloadfolder, int maxdownloads, int reconnectinterval, int connectinterval, int requestinterval)
		{
			strDownloadFolder = downloadfolder;
			intMaximumDownloads = maxdownloads;
			intReconnectInterval = reconnectinterval*1000;
			intConnectInterval = connectinterval*1000;
			intRequestInterval = requestinterval*1000;

			// The collection handlers are attached here, before Load. queues_OnQueueAdded and
			// history_OnHistoryAdded check bInitialized before writing anything.
			queues = new QueueCollection();
			queues.OnQueueAdded += new QueueEventHandler(queues_OnQueueAdded);
			queues.OnQueueRemoved += new QueueEventHandler(queues_OnQueueRemoved);

			history = new HistoryCollection();
			history.OnHistoryRemoved += new HistoryEventHandler(history_OnHistoryRemoved);
			history.OnHistoryAdded += new HistoryEventHandler(history_OnHistoryAdded);
		}

		public void AcceptUnauthorizedTransfer(DCCFileTransfer dccFileTrans)
		{
		}

		/// <summary>
		/// Hands the path to Process.Start and ignores any exception.
		/// </summary>
		public void OpenFolder(string directory)
		{
			try
			{
				Process.Start(directory);
			}
			catch
			{}
		}

		/// <summary>
		/// Returns true only if the file exists and Process.Start did not throw.
		/// </summary>
		public bool OpenFile(string file)
		{
			bool open = false;
			if(File.Exists(file))
			{
				try
				{
					Process.Start(file);
					open = true;
				}
				catch
				{}
			}
			return open;
		}

		/// <summary>
		/// For a transfer that has not finished, the path comes from the live transfer with this
		/// id. For a finished one, it is the history entry's Location, a backslash and File, for
		/// example "C:\Downloads" plus "a.zip" gives "C:\Downloads\a.zip".
		/// </summary>
		public bool OpenFile(int id, bool completed)
		{
			bool open = false;
			string file;
			if(!completed)
			{
				DCCFileTransfer dccFileTrans = new DCCFileTransfer();
				// If no live transfer has this id, the freshly built transfer is kept and its
				// FullFileName is used.
				this.GetFileTransferFromQueue(id, ref dccFileTrans);
				file = dccFileTrans.FullFileName;
			}
			else
			{
				History history = this.history.GetHistoryFromID(id);
				file = (history.Location + "\\" + history.File);
			}
			
			if(File.Exists(file))
			{
				try
				{
					Process.Start(file);
					open = true;
				}
				catch
				{}
			}
			return open;
		}

		/// <summary>
		/// Finds the history entry by file location and removes it from the collection, which leads
		/// to history_OnHistoryRemoved deleting its row. Does nothing when no entry matches.
		/// </summary>
		public void RemoveHistory(string filelocation)
		{
			History hst = this.history.GetHistoryFromFileLocation(filelocation);
			if(hst != null)
			{
				this.RemoveFromHistory(hst);
			}
		}

		/// <summary>
		/// Scans the whole list, keeps the index of the last transfer with this id and removes only
		/// that one. Does nothing if the id is absent.
		/// </summary>
		private void RemoveTransferQueue(int id)
		{
			int pos = -1;
			int limit = this.arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccFileTrans = (DCCFileTransfer) this.arrTransferQueue[i];
				if(dccFileTrans.TransferID == id)
				{
					pos = i;
				}
			}
			if(pos != -1)
			{
				this.arrTransferQueue.RemoveAt(pos);
			}
		}

		/// <summary>
		/// First raises QueueRemoved for each COMPLETED transfer, then removes them in a second
		/// pass so the first loop's indexes stay valid. Neither pass touches the queue collection
		/// or Queues.xml.
		/// </summary>
		public void ClearCompleted()
		{
			int limit = this.arrTransferQueue.Count;
			ArrayList remids = new ArrayList();
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccTrans = (DCCFileTransfer)this.arrTransferQueue[i];
				if(dccTrans.Status == DCCFileTransfer.TRANSFER_STATUS.COMPLETED)
				{
					int id = dccTrans.TransferID;
					remids.Add(id);
					Queue q = new Queue();
					q.ID = id;
					if(queueRemovedHandler != null)
					{
						queueRemovedHandler(q);
					}
				}
			}
			foreach(int id in remids)
			{
				this.RemoveTransferQueue(id);
			}
		}

		/// <summary>
		/// With a queue entry, autoQueueClear is forced on so that removing the entry raises
		/// QueueRemoved, then restored, and the live transfer is taken out of the list. Without an
		/// entry, QueueRemoved is raised directly with only the id set.
		/// </summary>
		public void RemoveQueue(int id)
		{
			Queue q = this.queues.GetQueueFromID(id);
			if(q != null)
			{
				bool clear = this.autoQueueClear;
				autoQueueClear = true;
				this.RemoveFromQueues(q);
				autoQueueClear = clear;
				this.RemoveTransferQueue(id);
			}
			else
			{
				q = new Queue();
				q.ID = id;
				if(queueRemovedHandler != null)
				{
					queueRemovedHandler(q);
				}
			}
		}

		/// <summary>
		/// A non-zero tid is looked up by id. Otherwise the network is passed as the title
		/// argument, which matches a transfer whose Network equals it (ignoring case) or whose
		/// Title occurs inside it. A non-null Nick after the lookup marks a match.
		/// </summary>
		public void ProcessXDCCRemotelyQueuedNotice(string nick, string network, int tid)
		{
			DCCFileTransfer dccFileTrans = new DCCFileTransfer();
			if(tid != 0)
			{
				this.GetFileTransferFromQueue(tid, ref dccFileTrans);
				if(dccFileTrans.Nick != null)
				{
					dccFileTrans.RemotelyQueued();
				}
			}
			else
			{
				this.GetFileTransferFromQueue(nick, network, ref dccFileTrans);
				if(dccFileTrans.Nick != null)
				{
					dccFileTrans.RemotelyQueued();
				}
			}
		}

		public void ProcessUserJoinMessage(string usernick)
		{
			// Calls RequestFile without comparing the running count with MaximumDownloads.
			int limit = arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccTrans = (DCCFileTransfer)arrTransferQueue[i];
				// A transfer is re-requested at most once per entry in arrTransfersRequestedOnJoin,
				// which nothing in this class ever clears. Paused, completed and canceled
				// transfers are skipped.
				if(!arrTransfersRequestedOnJoin.Contains(dccTrans.TransferID) && dccTrans.Nick.ToLower() == usernick.ToLower() && 
					dccTrans.Status != DCCFileTransfer.TRANSFER_STATUS.PAUSED &&
					dccTrans.Status != DCCFileTransfer.TRANSFER_STATUS.COMPLETED &&
					dccTrans.Status != DCCFileTransfer.TRANSFER_STATUS.CANCELED)
				{	
					dccTrans.RequestFile();
					this.arrTransfersRequestedOnJoin.Add(dccTrans.TransferID);
					if(!arrRequestedTransfers.Contains(dccTrans.TransferID))
					{
						arrRequestedTransfers.Add(dccTrans.TransferID);
					}
				}	
			}
		}

		/// <summary>
		/// Same matching as ProcessXDCCRemotelyQueuedNotice, but calls AlreadyQueued on the matched
		/// transfer.
		/// </summary>
		public void ProcessXDCCAlreadyQueuedNotice(string nick, string network, int tid)
		{
			DCCFileTransfer dccFileTrans = new DCCFileTransfer();
			if(tid != 0)
			{
				this.GetFileTransferFromQueue(tid, ref dccFileTrans);
				if(dccFileTrans.Nick != null)
				{
					dccFileTrans.AlreadyQueued();
				}
			}
			else
			{
				this.GetFileTransferFromQueue(nick, network, ref dccFileTrans);
				if(dccFileTrans.Nick != null)
				{
					dccFileTrans.AlreadyQueued();
				}
			}
		}

		/// <summary>
		/// Same matching as ProcessXDCCRemotelyQueuedNotice, but calls TooManyTransfers on the
		/// matched transfer.
		/// </summary>
		public void ProcessXDCCTooManyTransfersNotice(string nick, string network, int tid)
		{
			DCCFileTransfer dccFileTrans = new DCCFileTransfer();
			if(tid != 0)
			{
				this.GetFileTransferFromQueue(tid, ref dccFileTrans);
				if(dccFileTrans.Nick != null)
				{
					dccFileTrans.TooManyTransfers();
				}
			}
			else
			{
				this.GetFileTransferFromQueue(nick, network, ref dccFileTrans);
				if(dccFileTrans.Nick != null)
				{
					dccFileTrans.TooManyTransfers();
				}
			}
		}

		/// <summary>
		/// Reuses a live transfer from the same nick whose title matches. Otherwise it creates one
		/// with a fresh random id, wires it up, lists it and stores a matching queue entry. In both
		/// cases RequestFile is called only when fewer transfers are DOWNLOADING than
		/// MaximumDownloads allows.
		/// </summary>
		public void ProcessFileRequest(string nick, string network, string filename, string title, int pack, string directory, string size, string trigger, SERVER_TYPE type)
		{
			DCCFileTransfer dccFileTrans = new DCCFileTransfer();
			this.GetFileTransferFromQueue(nick, title, ref dccFileTrans);
			// A TransferID of 0 after the lookup is treated as no match.
			if(dccFileTrans.TransferID == 0)
			{
				dccFileTrans = new DCCFileTransfer(title, pack, filename, directory, size, nick, network, this.strDownloadFolder, trigger, type, GetRandomTransferID(), true);
				dccFileTrans.ReconnectionInterval = this.intReconnectInterval;
				dccFileTrans.ConnectInterval = this.intConnectInterval;
				dccFileTrans.RequestInterval = this.intRequestInterval;
				// LoadQueues attaches the same six handlers to loaded transfers, so any change
				// here should be made there as well.
				dccFileTrans.OnRetryTimedOut += new EventHandler(dccFileTrans_OnRetryTimedOut);
				dccFileTrans.OnRequestTimedOut += new EventHandler(dccFileTrans_OnRequestTimedOut);
				dccFileTrans.OnTransferRequest += new EventHandler(dccFileTrans_OnTransferRequest);
				dccFileTrans.OnTransferStatusChange += new DCCFileTransfer.DCCFileTransferStatusChangeEventHandler(dccFileTrans_OnTransferStatusChange);
				dccFileTrans.RemoveTransferFromRemoteQueue += new EventHandler(dccFileTrans_RemoveTransferFromRemoteQueue);
				dccFileTrans.OnTransferComplete += new DCCFileTransfer.DCCFileTransferCompleteEventHandler(this.OnFileTransferComplete);
				this.arrTransferQueue.Add(dccFileTrans);
				Queue q = new Queue();
				q.ID = dccFileTrans.TransferID;
				q.Directory = dccFileTrans.ServerDirectory;
				q.File = dccFileTrans.FileName;
				q.Network = dccFileTrans.Network;
				q.Nick = dccFileTrans.Nick;
				q.Pack = dccFileTrans.Pack;
				q.Resume = dccFileTrans.IsResumable;
				q.Size = dccFileTrans.FileSize;
				q.TimesResumed = dccFileTrans.TimesResumed;
				q.Title = dccFileTrans.Title;
				q.Trigger = dccFileTrans.Trigger;
				// LoadQueues maps this back: "XDCC" becomes SERVER_TYPE.XDCC and any other value
				// becomes FSERVE.
				if(dccFileTrans.ServerType == SERVER_TYPE.FSERVE)
				{
					q.Type = "FSERVE";
				}
				else
				{
					q.Type = "XDCC";
				}
				// LoadQueues pauses a loaded transfer only when this string is exactly "Paused".
				q.Status = dccFileTrans.GetStatus();
				// After Load, adding the entry makes queues_OnQueueAdded append a row to
				// Queues.xml and raise QueueAdded.
				this.AddToQueues(q);
				if(fileTransferAddedHandler != null)
				{
					fileTransferAddedHandler(this, new DCCFileTransferAddedEventArgs(dccFileTrans));
				}
			}
			// Example: with a maximum of 2 and one transfer DOWNLOADING, 2 > 1 and the file is
			// requested. With two DOWNLOADING it is not, and only CheckQueuedTransfers can request
			// it later, once it is LOCALLY_QUEUED.
			if(this.intMaximumDownloads > this.GetCurrentTransfers())
			{
				dccFileTrans.RequestFile();
				if(!this.arrRequestedTransfers.Contains(dccFileTrans.TransferID))
				{
					this.arrRequestedTransfers.Add(dccFileTrans.TransferID);
				}
			}
		}

		/// <summary>
		/// History is loaded before queues, and bInitialized is set only afterwards, so entries
		/// read from the files are not appended back to them.
		/// </summary>
		public void Load()
		{
			this.LoadHistory();
			this.LoadQueues();
			this.bInitialized = true;
		}

		private Random rndTransferID = new Random();

		/// <summary>
		/// Picks a five-digit id (10000 to 99998, since the upper bound of Next is excluded) and
		/// retries on a clash. One Random serves every call, so a retry draws a new value.
		/// </summary>
		private int GetRandomTransferID()
		{
			int id = rndTransferID.Next(10000,99999);
			int limit = this.arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer trans = this.arrTransferQueue[i] as DCCFileTransfer;
				if(trans.TransferID == id)
				{
					// The nested call draws again and rechecks the whole list. Only ids in
					// arrTransferQueue count as taken.
					id = GetRandomTransferID();
					break;
				}
			}
			return id;
		}

		/// <summary>
		/// Replaces the ref argument with the last transfer that has this id, and leaves it
		/// untouched when none does.
		/// </summary>
		private void GetFileTransferFromQueue(int id, ref DCCFileTransfer dccFileTrans)
		{
			foreach(DCCFileTransfer dccTrans in this.arrTransferQueue)
			{
				if(dccTrans.TransferID == id)
				{
					dccFileTrans = dccTrans;
				}
			}
		}

		/// <summary>
		/// All comparisons ignore case. The title argument can match either a stored Title as a
		/// substring or the Network exactly; spaces count as underscores, as a file server sends
		/// them in a DCC SEND. The last match in the list wins, and the ref argument is left
		/// untouched when nothing matches.
		/// </summary>
		public void GetFileTransferFromQueue(string nick, string title, ref DCCFileTransfer dccFileTrans)
		{
			foreach(DCCFileTransfer dccTrans in this.arrTransferQueue)
			{
				if(dccTrans.Nick.ToUpper() == nick.ToUpper())
				{
					if(title.Replace(" ", "_").ToUpper().IndexOf(dccTrans.Title.Replace(" ", "_").ToUpper()) != -1 || title.ToUpper() == dccTrans.Network.ToUpper())
					{
						dccFileTrans = dccTrans;
					}
				}
			}

		}

		/// <summary>
		/// Only IsResumable is updated, and only for a non-zero tid. The lookup runs first, so for
		/// an unknown tid the freshly built transfer receives the value.
		/// </summary>
		public void ProcessXDCCFileSendNotice(string nick, string pack, string size, bool resumable, string message, int tid)
		{
			DCCFileTransfer dccFileTrans = new DCCFileTransfer();
			this.GetFileTransferFromQueue(tid, ref dccFileTrans);
			if(tid != 0)
			{
				if(dccFileTrans.IsResumable != resumable)
				{
					dccFileTrans.IsResumable = resumable;
				}
			}
		}

		/// <summary>
		/// Returns true when a transfer from a different nick has the same file name, ignoring
		/// case. Transfers from the same nick never count.
		/// </summary>
		public bool CheckIfFIleIsAlreadyBeingHandled(string nick, string file)
		{
			int limit = this.arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccTrans = (DCCFileTransfer) this.arrTransferQueue[i];
				if(dccTrans.Nick.ToUpper() != nick.ToUpper())
				{
					if(dccTrans.FileName.ToUpper() == file.ToUpper())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Fills in the connection details of the matched transfer. If its file can be resumed, it
		/// raises OnDCCFileTransferRequestResume with the transfer's resume message for the caller
		/// to send, and the accept reply then reaches ProcessDCCFileAccept. Otherwise the transfer
		/// starts at once.
		/// </summary>
		public void StartDCCFileTransfer(string nick, string fname, string ip, int port, long fsize, string network, int tid)
		{
			DCCFileTransfer dccFileTrans = new DCCFileTransfer();
			if(tid != 0)
			{
				this.GetFileTransferFromQueue(tid, ref dccFileTrans);
				if(this.CheckIfFIleIsAlreadyBeingHandled(nick, fname))
				{
					// Asks the transfer for a different local file name, so that two senders
					// offering the same name do not write to one file.
					fname = dccFileTrans.GetUniqueFileName(fname);
				}
				dccFileTrans.DCCFileTransferDetails(ip, port, fname, fsize);
				if(dccFileTrans.CanResume())
				{
					string resumemessage = dccFileTrans.GetResumeMessage();
					if(fileTransferRequestResumeHandler != null)
					{
						fileTransferRequestResumeHandler(this, new DCCFileTransferRequestResumeEventArgs(dccFileTrans.Network, resumemessage, dccFileTrans.TransferID, dccFileTrans.Nick));
					}
				}
				else
				{
					dccFileTrans.Start();
				}
			}
			else
			{
				// A SEND without a transfer id (a file server's) is matched by its nick and a
				// queued title that the file name holds. Without a match Nick stays null and
				// nothing happens.
				this.GetFileTransferFromQueue(nick, fname, ref dccFileTrans);
				if(dccFileTrans.Nick != null)
				{
					dccFileTrans.DCCFileTransferDetails(ip, port, fname, fsize);
					if(dccFileTrans.CanResume())
					{
						string resumemessage = dccFileTrans.GetResumeMessage();
						if(fileTransferRequestResumeHandler != null)
						{
							fileTransferRequestResumeHandler(this, new DCCFileTransferRequestResumeEventArgs(dccFileTrans.Network, resumemessage, dccFileTrans.TransferID, dccFileTrans.Nick));
						}
					}
					else
					{
						dccFileTrans.Start();
					}
				}
			}
		}

		/// <summary>
		/// Matches by nick and by the file name used as title. The slot number is not used here.
		/// </summary>
		public void ProcessFileTransferRemotelyQueued(string nick, string file, int slot)
		{
			DCCFileTransfer dccFileTrans = new DCCFileTransfer();
			this.GetFileTransferFromQueue(nick, file, ref dccFileTrans);
			if(dccFileTrans.Nick != null)
			{
				dccFileTrans.RemotelyQueued();
			}
		}

		/// <summary>
		/// Passes the accepted file name, port and resume point to the transfer found by id. A tid
		/// of 0 is ignored.
		/// </summary>
		public void ProcessDCCFileAccept(string nick, string filename, int port, long resumepoint, string network, int tid)
		{
			DCCFileTransfer dccFileTrans = new DCCFileTransfer();
			this.GetFileTransferFromQueue(tid, ref dccFileTrans);
			if(tid != 0)
			{
				dccFileTrans.Resume(filename, port, resumepoint);
			}
		}

		/// <summary>
		/// Runs under objCompleteLock, so one completion at a time updates the totals, history and
		/// lists. The next locally queued transfer is requested before the finished one's id leaves
		/// arrRequestedTransfers and the list.
		/// </summary>
		public void OnFileTransferComplete(object sender, DCCFileTransfer.DCCFileTransferCompleteEventArgs e)
		{
			lock(this.objCompleteLock)
			{
				if(e.ID != 0)
				{
					DCCFileTransfer dccFileTrans = new DCCFileTransfer();
					this.GetFileTransferFromQueue(e.ID, ref dccFileTrans);
					if(dccFileTrans != null)
					{
						this.intTotalFilesTransfered ++;
						this.lTotalBytesTransfered += e.SizeInBytes;
						this.intTotalFilesTransferedToday ++;
						this.lTotalBytesTransferedToday += e.SizeInBytes;

						History hst = new History();
						hst.AverageSpeed = e.Speed;
						hst.File = e.FileName;
						hst.FinishedOn = e.DoneDT;
						hst.ID = e.ID;
						hst.Location = e.Location;
						hst.Network = e.Network;
						hst.Nick = e.Nick;
						hst.Resumed = e.TimesResumed;
						hst.Size = e.Size;
						hst.StartedOn = e.StartDT;
						hst.Title = e.Title;
						hst.Trigger = e.Trigger;
						hst.Type = e.Type;
						// AddToHistory drops the queue entry with the same id. With autoQueueClear
						// off, queues_OnQueueRemoved deletes its row but does not raise
						// QueueRemoved.
						bool clear = this.autoQueueClear;
						this.autoQueueClear = false;
						this.AddToHistory(hst);
						this.autoQueueClear = clear;
						if(fileTransferCompleteHandler != null)
						{
							fileTransferCompleteHandler(e.Title, new System.EventArgs());
						}
						this.CheckQueuedTransfers();
						if(this.arrRequestedTransfers.Contains(dccFileTrans.TransferID))
						{
							this.arrRequestedTransfers.Remove(dccFileTrans.TransferID);	
						}
						if(arrTransferQueue.Contains(dccFileTrans))
						{
							this.arrTransferQueue.Remove(dccFileTrans);
						}
					}
				}
			}
		}

		/// <summary>
		/// Requests at most one transfer per call: the first LOCALLY_QUEUED one not yet in
		/// arrRequestedTransfers. For example, with A downloading, B queued and requested, and C
		/// queued, only C is requested. MaximumDownloads is not checked.
		/// </summary>
		private void CheckQueuedTransfers()
		{
			foreach(DCCFileTransfer dccTrans in this.arrTransferQueue)
			{
				if(dccTrans.Status == DCCFileTransfer.TRANSFER_STATUS.LOCALLY_QUEUED && !this.arrRequestedTransfers.Contains(dccTrans.TransferID))
				{
					dccTrans.RequestFile();
					if(!this.arrRequestedTransfers.Contains(dccTrans.TransferID))
					{
						this.arrRequestedTransfers.Add(dccTrans.TransferID);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Rebuilds the queue collection and one live transfer for each row of Queues.xml, keeping
		/// the stored id. The transfers are wired up but not requested. Any exception, such as a
		/// cast from an empty column, ends loading, and the rows already read are kept.
		/// </summary>
		private void LoadQueues()
		{
			try
			{
				System.IO.Stream stream = typeof(DownloadManager).Assembly.GetManifestResourceStream(this.strQueueSchemaResource);
				if(stream != null)
				{
					DataSet ds = new DataSet();
					ds.ReadXmlSchema(stream);
					stream.Close();
					if(File.Exists(this.strQueueLocation))
					{
						ds.ReadXml(this.strQueueLocation);
						foreach(DataRow row in ds.Tables[0].Rows)
						{
							Queue q = new Queue();
							q.ID = (int)row["ID"];
							q.Directory = row["Directory"] as string;
							q.File = row["File"] as string;
							q.Network = row["Network"] as string;
							q.Nick = row["Nick"] as string;
							q.Pack = (int)row["Pack"];
							q.Resume = (bool)row["Resume"];
							q.Size = row["Size"] as string;
							q.TimesResumed = (int)row["TimesResumed"];
							q.Title = row["Title"] as string;
							q.Trigger = row["Trigger"] as string;
							q.Type = row["Type"] as string;
							q.Status = (string)row["Status"];
							this.queues.Add(q);
							SERVER_TYPE tp;
							if(q.Type == "XDCC")
							{
								tp = SERVER_TYPE.XDCC;
							}
							else
							{
								tp = SERVER_TYPE.FSERVE;
							}
							// Same argument order as in ProcessFileRequest, but with the id from
							// the file instead of a new random one.
							DCCFileTransfer dccTrans = new DCCFileTransfer(q.Title, q.Pack, q.File, q.Directory, q.Size, q.Nick, q.Network, this.strDownloadFolder, q.Trigger, tp, q.ID, true);
							dccTrans.LoadTransfer();
							dccTrans.ReconnectionInterval = this.intReconnectInterval;
							dccTrans.ConnectInterval = this.intConnectInterval;
							dccTrans.RequestInterval = this.intRequestInterval;
							if(q.Status == "Paused")
							{
								dccTrans.PauseTransfer();
							}
							dccTrans.IsResumable = q.Resume;
							dccTrans.OnTransferStatusChange += new DCCFileTransfer.DCCFileTransferStatusChangeEventHandler(dccFileTrans_OnTransferStatusChange);
							dccTrans.OnRetryTimedOut += new EventHandler(dccFileTrans_OnRetryTimedOut);
							dccTrans.OnRequestTimedOut += new EventHandler(dccFileTrans_OnRequestTimedOut);
							dccTrans.OnTransferRequest += new EventHandler(dccFileTrans_OnTransferRequest);
							dccTrans.RemoveTransferFromRemoteQueue += new EventHandler(dccFileTrans_RemoveTransferFromRemoteQueue);
							dccTrans.OnTransferComplete += new DCCFileTransfer.DCCFileTransferCompleteEventHandler(this.OnFileTransferComplete);
							this.arrTransferQueue.Add(dccTrans);
						}
					}
				}
			}
			catch
			{}
		}

		/// <summary>
		/// Rebuilds the history collection and the totals from History.xml. Each row counts as one
		/// file. A row is counted as today when less than a whole day has passed since FinishedOn
		/// (TimeSpan.Days is 0), for example 23 hours ago but not 25.
		/// </summary>
		private void LoadHistory()
		{
			try
			{
				System.IO.Stream stream = typeof(DownloadManager).Assembly.GetManifestResourceStream(this.strHistorySchemaResource);
				if(stream != null)
				{
					DataSet ds = new DataSet();
					ds.ReadXmlSchema(stream);
					stream.Close();
					if(File.Exists(this.strHistoryLocation))
					{
						ds.ReadXml(this.strHistoryLocation);
						foreach(DataRow row in ds.Tables[0].Rows)
						{
							History hst = new History();
							hst.AverageSpeed = (string)row["AverageSpeed"];
							hst.File = (string)row["File"];
							hst.FinishedOn = (DateTime)row["FinishedOn"];
							hst.ID = (int)row["ID"];
							hst.Location = (string)row["Location"];
							hst.Network = (string)row["Network"];
							hst.Nick = (string)row["Nick"];
							hst.Resumed = (int)row["Resumed"];
							hst.Size = (string)row["Size"];
							hst.StartedOn = (DateTime)row["StartedOn"];
							hst.Title = (string)row["Title"];
							hst.Trigger = (string)row["Trigger"];
							hst.Type = (string)row["Type"];
							this.history.Add(hst);

							bool today = false;
							TimeSpan ts = DateTime.Now - hst.FinishedOn;
							if(ts.Days == 0)
							{
								today = true;
							}

							this.intTotalFilesTransfered ++;
							if(today)					
							{
								this.intTotalFilesTransferedToday ++;
							}

							try
							{
								// Size is read as a number, a space and a unit. For example,
								// "700.5 MB" gives 700.5 × 1024 × 1024 = 734527488 bytes. Other
								// units add no bytes, and a parse error skips only the byte count,
								// not the file count. float.Parse uses the current culture's
								// decimal separator.
								string[] values = hst.Size.Split(' ');
								string type = values[1];
								if(type == "MB" )
								{
									long s = (long)(float.Parse(values[0]) * 1024 * 1024);
									this.lTotalBytesTransfered += s;
									if(today)
									{
										this.lTotalBytesTransferedToday += s;
									}
								}
								else if(type == "KB")
								{
									long s = (long)(float.Parse(values[0]) * 1024);
									this.lTotalBytesTransfered += s;
									if(today)
									{
										this.lTotalBytesTransferedToday += s;
									}
								}
								if(type == "GB")
								{
									long s = (long)(float.Parse(values[0]) * 1024 * 1024 * 1024);
									this.lTotalBytesTransfered += s;
									if(today)
									{
										this.lTotalBytesTransferedToday += s;
									}
								}
							}
							catch
							{}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Drops the queue entry with the same id before adding to history, so a finished transfer
		/// does not remain in both lists.
		/// </summary>
		private void AddToHistory(History hst)
		{
			Queue q = this.queues.GetQueueFromID(hst.ID);
			if(q != null)
			{
				this.queues.Remove(q);
			}
			this.history.Add(hst);
		}

		private void RemoveFromHistory(History hst)
		{
			this.history.Remove(hst);
		}

		private void AddToQueues(Queue queue)
		{
			this.queues.Add(queue);
		}

		private void RemoveFromQueues(Queue queue)
		{
			this.queues.Remove(queue);
		}

		/// <summary>
		/// Converts bytes to megabytes with one decimal, for example 734527488 becomes "700.5MB".
		/// The number is formatted with the current culture.
		/// </summary>
		public string GetTotalSizeTransfered()
		{
			return (this.lTotalBytesTransfered/1024f/1024f).ToString("0.0") + "MB";
		}

		public int GetTotalFilesTransfered()
		{
			return this.intTotalFilesTransfered;
		}

		public string GetTotalSizeTransferedToday()
		{
			return (this.lTotalBytesTransferedToday/1024f/1024f).ToString("0.0") + "MB";
		}

		public int GetTotalFilesTransferedToday()
		{
			return this.intTotalFilesTransferedToday;
		}

		/// <summary>
		/// Does nothing if the file is absent. Exceptions from File.Delete reach the caller.
		/// </summary>
		public void DeleteFile(string file)
		{
			if(File.Exists(file))
			{
				File.Delete(file);
			}
		}

		public bool FileExists(string file)
		{
			return File.Exists(file);
		}

		/// <summary>
		/// Cancels the first transfer with this id and, only while autoQueueClear is true, removes
		/// its queue entry. The transfer itself stays in arrTransferQueue.
		/// </summary>
		public void CancelTransfer(int id)
		{
			int limit = this.arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccFIle = (DCCFileTransfer) this.arrTransferQueue[i];
				if(dccFIle.TransferID == id)
				{
					dccFIle.CancelTransfer();
					if(this.autoQueueClear)
					{
						Queue q = this.queues.GetQueueFromID(id);
						if(q != null)
						{
							this.queues.Remove(q);
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Pauses the first transfer with this id. Its queue row is updated later, through the
		/// status-change handler.
		/// </summary>
		public void PauseTransfer(int id)
		{
			int limit = this.arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccFIle = (DCCFileTransfer) this.arrTransferQueue[i];
				if(dccFIle.TransferID == id)
				{
					dccFIle.PauseTransfer();
					break;
				}
			}
		}

		/// <summary>
		/// Resumes by calling RequestFile again, not Resume, and does not check MaximumDownloads.
		/// </summary>
		public void ResumeTransfer(int id)
		{
			int limit = this.arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccFIle = (DCCFileTransfer) this.arrTransferQueue[i];
				if(dccFIle.TransferID == id)
				{
					dccFIle.RequestFile();
					if(!this.arrRequestedTransfers.Contains(dccFIle.TransferID))
					{
						this.arrRequestedTransfers.Add(dccFIle.TransferID);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Updates the in-memory entry, then rewrites the row with the same ID in Queues.xml.
		/// PAUSED sets "Paused", any other status replaces a stored "Paused", and all other
		/// statuses leave Status as it was.
		/// </summary>
		private void UpdateQueue(Queue queue, string file, DCCFileTransfer.TRANSFER_STATUS tstatus, int timesresumed, bool resumable, string size)
		{
			queue.File = file;
			queue.TimesResumed = timesresumed;
			queue.Resume = resumable;
			if(tstatus == DCCFileTransfer.TRANSFER_STATUS.PAUSED)
			{
				queue.Status = "Paused";
			}
			else if(queue.Status == "Paused")
			{
				queue.Status = "Locally Queued"; //As every transfer that is not paused comes back
			}

			// The lock covers the whole try statement, and returning inside it releases the lock.
			// A missing Queues.xml makes ReadXml throw, and the catch skips the write.
			lock(this.objQueueFileLock)
			try
			{
				System.IO.Stream stream = typeof(DownloadManager).Assembly.GetManifestResourceStream(this.strQueueSchemaResource);
				if(stream == null)
				{
					return ;
				}
				DataSet ds = new DataSet();
				ds.ReadXmlSchema(stream);
				stream.Close();
				ds.ReadXml(this.strQueueLocation);
				foreach(DataRow row in ds.Tables[0].Rows)
				{
					if((int)row["ID"] == queue.ID)
					{
						row["TimesResumed"] = queue.TimesResumed;
						row["File"] = queue.File;
						row["Resume"] = queue.Resume;
						if(tstatus == DCCFileTransfer.TRANSFER_STATUS.PAUSED)
						{
							queue.Status = "Paused";
						}
						row["Status"] = queue.Status;
						// Only the file row changes. queue.Title and queue.Size stay "???", so
						// later status changes keep calling UpdateQueue.
						if(queue.Title == "???")
						{
							row["Title"] = "[No Title]";
						}
						if(queue.Size == "???")
						{
							row["Size"] = size;
						}
						break;
					}
				}
				ds.WriteXml(this.strQueueLocation);
			}
			catch
			{}
		}

		/// <summary>
		/// Counts only DOWNLOADING transfers. Queued, requested or paused transfers do not use up a
		/// slot.
		/// </summary>
		public int GetCurrentTransfers()
		{
			int count = 0;
			foreach(DCCFileTransfer dccTrans in this.arrTransferQueue)
			{
				if(dccTrans.Status == DCCFileTransfer.TRANSFER_STATUS.DOWNLOADING)
				{
					count ++;
				}
			}
			return count;
		}

		#region Transfer Events
		/// <summary>
		/// Always forwards the status to listeners. Queues.xml is rewritten only when a stored
		/// value differs, the transfer is or was paused, or the title or size is still "???". For
		/// example, TimesResumed 1 stored and 2 reported triggers a rewrite.
		/// </summary>
		private void dccFileTrans_OnTransferStatusChange(object sender, DCCFileTransfer.DCCFileTransferStatusEventArgs e)
		{
			if(fileTransferStatusChangeHandler != null)
			{
				fileTransferStatusChangeHandler(this, new DCCFileTransferStatusChangeEventArgs(e));
			}
			Queue q = this.queues.GetQueueFromID(e.TransferID);
			if(q != null)
			{
				if(q.File != e.FileName || e.StatusType == DCCFileTransfer.TRANSFER_STATUS.PAUSED || q.Status == "Paused" || q.TimesResumed != e.TimesResumed || q.Resume != e.Resumable || q.Size == "???"|| q.Title == "???")
				{
					this.UpdateQueue(q, e.FileName, e.StatusType, e.TimesResumed, e.Resumable, e.Size);
				}
			}
		}
		#endregion

		#region Queue Events
		/// <summary>
		/// After Load, appends the entry as a new row. If Queues.xml does not exist yet, it is
		/// created from the schema-only DataSet. QueueAdded is raised even when the file step is
		/// skipped or fails.
		/// </summary>
		private void queues_OnQueueAdded(Queue queue)
		{
			if(this.bInitialized)
			{
				lock(this.objQueueFileLock)
				try
				{
					DataSet ds = new DataSet();
					System.IO.Stream stream = typeof(DownloadManager).Assembly.GetManifestResourceStream(this.strQueueSchemaResource);
					if(stream == null)
					{
						return ;
					}
					ds.ReadXmlSchema(stream);
					stream.Close();
					if(File.Exists(this.strQueueLocation))
					{
						ds.ReadXml(this.strQueueLocation);
						DataRow row = ds.Tables[0].NewRow();
						row["Nick"] = queue.Nick;
						row["Type"] = queue.Type;
						row["Trigger"] = queue.Trigger;
						row["Directory"] = queue.Directory;
						row["Title"] = queue.Title;
						row["Pack"] = queue.Pack;
						row["File"] = queue.File;
						row["Size"] = queue.Size;
						row["Resume"] = queue.Resume;
						row["TimesResumed"] = queue.TimesResumed;
						row["Network"] = queue.Network;
						row["Status"] = queue.Status;
						row["ID"] = queue.ID;
						ds.Tables[0].Rows.Add(row);
						ds.WriteXml(this.strQueueLocation);
					}
					else
					{
						DataRow row = ds.Tables[0].NewRow();
						row["Nick"] = queue.Nick;
						row["Type"] = queue.Type;
						row["Trigger"] = queue.Trigger;
						row["Directory"] = queue.Directory;
						row["Title"] = queue.Title;
						row["Pack"] = queue.Pack;
						row["File"] = queue.File;
						row["Size"] = queue.Size;
						row["Resume"] = queue.Resume;
						row["TimesResumed"] = queue.TimesResumed;
						row["Network"] = queue.Network;
						row["Status"] = queue.Status;
						row["ID"] = queue.ID;
						ds.Tables[0].Rows.Add(row);
						ds.WriteXml(this.strQueueLocation);
					}
				}
				catch
				{}
			}
			if(queueAddedHandler != null)
			{
				queueAddedHandler(queue);
			}
		}

		/// <summary>
		/// Deletes the first row with a matching ID and rewrites the file. The stream is fetched
		/// outside the lock. QueueRemoved is raised inside the try, so a file error or
		/// autoQueueClear being off both suppress it.
		/// </summary>
		private void queues_OnQueueRemoved(Queue queue)
		{
			
			try
			{
				System.IO.Stream stream = typeof(DownloadManager).Assembly.GetManifestResourceStream(this.strQueueSchemaResource);
				lock(this.objQueueFileLock)
				if(stream != null)
				{
					DataSet ds = new DataSet();
					ds.ReadXmlSchema(stream);
					stream.Close();
					if(File.Exists(this.strQueueLocation))
					{
						ds.ReadXml(this.strQueueLocation);
						int pos = -1;
						for(int i=0; i<ds.Tables[0].Rows.Count; i++)
						{
							DataRow row = ds.Tables[0].Rows[i];
							if(queue.ID == (int)row["ID"])
							{
								pos = i;
								break;
							}
						}
						if(pos > -1)
						{
							ds.Tables[0].Rows.RemoveAt(pos);
							ds.WriteXml(this.strQueueLocation);
						}
					}
				}

				if(this.autoQueueClear)
				{
					if(queueRemovedHandler != null)
					{
						queueRemovedHandler(queue);
					}
				}
			}catch
			{}
		}
		#endregion

		#region History Events
		/// <summary>
		/// Mirrors queues_OnQueueAdded for History.xml. HistoryAdded is raised outside the try, so
		/// it happens even if writing fails.
		/// </summary>
		private void history_OnHistoryAdded(History historyitem)
		{
			if(this.bInitialized)
			{
				lock(this.objHistoryFileLock)
				try
				{
					DataSet ds = new DataSet();
					System.IO.Stream stream = typeof(DownloadManager).Assembly.GetManifestResourceStream(this.strHistorySchemaResource);
					if(stream != null)
					{
						ds.ReadXmlSchema(stream);
						stream.Close();
						if(File.Exists(this.strHistoryLocation))
						{
							ds.ReadXml(this.strHistoryLocation);
							DataRow row = ds.Tables[0].NewRow();
							row["ID"] = historyitem.ID;
							row["Title"] = historyitem.Title;
							row["File"] = historyitem.File;
							row["Size"] = historyitem.Size;
							row["Location"] = historyitem.Location;
							row["Nick"] = historyitem.Nick;
							row["Resumed"] = historyitem.Resumed;
							row["AverageSpeed"] = historyitem.AverageSpeed;
							row["Trigger"] = historyitem.Trigger;
							row["Network"] = historyitem.Network;
							row["StartedOn"] = historyitem.StartedOn;
							row["FinishedOn"] = historyitem.FinishedOn;
							row["Type"] = historyitem.Type;
							ds.Tables[0].Rows.Add(row);
							ds.WriteXml(this.strHistoryLocation);
						}
						else
						{
							DataRow row = ds.Tables[0].NewRow();
							row["ID"] = historyitem.ID;
							row["Title"] = historyitem.Title;
							row["File"] = historyitem.File;
							row["Size"] = historyitem.Size;
							row["Location"] = historyitem.Location;
							row["Nick"] = historyitem.Nick;
							row["Resumed"] = historyitem.Resumed;
							row["AverageSpeed"] = historyitem.AverageSpeed;
							row["Trigger"] = historyitem.Trigger;
							row["Network"] = historyitem.Network;
							row["StartedOn"] = historyitem.StartedOn;
							row["FinishedOn"] = historyitem.FinishedOn;
							row["Type"] = historyitem.Type;
							ds.Tables[0].Rows.Add(row);
							ds.WriteXml(this.strHistoryLocation);
						}
						
					}
				}
				catch
				{}
			}
			if(historyAddedHandler != null)
			{
				historyAddedHandler(historyitem);
			}
		}

		/// <summary>
		/// Deletes the first row with a matching ID, if any. HistoryRemoved is raised after the
		/// try, whatever happened to the file.
		/// </summary>
		private void history_OnHistoryRemoved(History historyitem)
		{
			try
			{
				System.IO.Stream stream = typeof(DownloadManager).Assembly.GetManifestResourceStream(this.strHistorySchemaResource);
				lock(this.objHistoryFileLock)
				if(stream != null)
				{
					DataSet ds = new DataSet();
					ds.ReadXmlSchema(stream);
					stream.Close();
					if(File.Exists(this.strHistoryLocation))
					{
						ds.ReadXml(this.strHistoryLocation);
						int pos = -1;
						for(int i=0; i<ds.Tables[0].Rows.Count; i++)
						{
							DataRow row = ds.Tables[0].Rows[i];
							if(historyitem.ID == (int)row["ID"])
							{
								pos = i;
								break;
							}
						}
						if(pos > -1)
						{
							ds.Tables[0].Rows.RemoveAt(pos);
							ds.WriteXml(this.strHistoryLocation);
						}
					}
				}
			}
			catch
			{}
			if(historyRemovedHandler != null)
			{
				historyRemovedHandler(historyitem);
			}
		}
		#endregion

		/// <summary>
		/// Affects only later calls. Transfers that already exist keep the folder and intervals
		/// they were given, and the new maximum is read at the next ProcessFileRequest.
		/// </summary>
		public void ApplySettingsChanges(string downloadfolder, int maxdownloads, int reconnectinterval, int connectinterval, int requestinterval)
		{
			this.strDownloadFolder = downloadfolder;
			this.intMaximumDownloads = maxdownloads;
			this.intReconnectInterval = reconnectinterval*1000;
			this.intConnectInterval = connectinterval*1000;
			this.intRequestInterval = requestinterval*1000;
		}

		/// <summary>
		/// Returns an empty string when no live transfer has this id.
		/// </summary>
		public string GetTransferNetwork(int tid)
		{
			int limit = this.arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccTrans = (DCCFileTransfer)this.arrTransferQueue[i];
				if(dccTrans.TransferID == tid)
				{
					return dccTrans.Network;
				}
			}
			return "";
		}

		/// <summary>
		/// Writes the last matching transfer's values into the ref arguments, and leaves them
		/// unchanged when no transfer matches.
		/// </summary>
		public void GetTransferStatus(int tid, ref int progress, ref string progresspercent, ref string downloadedovertotal)
		{
			int limit = this.arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccTrans = (DCCFileTransfer)this.arrTransferQueue[i];
				if(dccTrans.TransferID == tid)
				{
					progress = dccTrans.PercentCompleted;
					progresspercent = dccTrans.Progress;
					downloadedovertotal = dccTrans.DownloadedOverTotal;
				}
			}
		}

		/// <summary>
		/// Returns the text from the last dot onward, including the dot, for example
		/// "movie.part1.avi" gives ".avi". Returns an empty string when there is no dot, the name
		/// is empty, or the id is unknown.
		/// </summary>
		public string GetFileExtension(int tid)
		{
			int limit = this.arrTransferQueue.Count;
			for(int i=0; i<limit; i++)
			{
				DCCFileTransfer dccTrans = (DCCFileTransfer)this.arrTransferQueue[i];
				if(dccTrans.TransferID == tid)
				{
					if(dccTrans.FileName != "" && dccTrans.FileName != null)
					{
						int index = dccTrans.FileName.LastIndexOf(".");
						if(index != -1)
						{
							int length = dccTrans.FileName.Length - index;
							return dccTrans.FileName.Substring(index, length);
						}
						else
						{
							return "";				
						}
					}
				}
			}
			return "";
		}

		#region DCCFileTransfer

		/// <summary>
		/// Passes the transfer's request on to the caller, which sends it. The sender is cast to
		/// DCCFileTransfer.
		/// </summary>
		private void dccFileTrans_OnTransferRequest(object sender, EventArgs e)
		{
			if(this.fileTransferRequestHandler != null)
			{
				this.fileTransferRequestHandler(this, new DCCFileTransferRequestEventArgs((DCCFileTransfer)sender));
			}
		}
		/// <summary>
		/// Reads nick, network and id from the sender only when a listener is attached.
		/// </summary>
		private void dccFileTrans_OnRequestTimedOut(object sender, EventArgs e)
		{
			if(this.requestTimeOutHandler != null)
			{
				DCCFileTransfer dccTrans = sender as DCCFileTransfer;
				this.requestTimeOutHandler(this, new RequestTimeOutEventArgs(dccTrans.Nick, dccTrans.Network, dccTrans.TransferID));
			}
		}

		private void dccFileTrans_RemoveTransferFromRemoteQueue(object sender, EventArgs e)
		{
			if(this.removeRemoteQueueHandler != null)
			{
				DCCFileTransfer dccTrans = sender as DCCFileTransfer;
				this.removeRemoteQueueHandler(this, new RemoveRemoteQueueEventArgs(dccTrans.Nick, dccTrans.Network, dccTrans.TransferID));
			}
		}

		/// <summary>
		/// A retry that timed out frees a turn, so the next locally queued transfer is requested.
		/// </summary>
		private void dccFileTrans_OnRetryTimedOut(object sender, EventArgs e)
		{
			CheckQueuedTransfers();
		}
		#endregion

		#region HelperEventArgs
		/// <summary>
		/// A read-only set of display strings and the resumable flag, all fixed by the constructor.
		/// </summary>
		public class DCCFileTransferEventArgs:EventArgs
		{
			private string strFileName;
			public string FileName
			{
				get
				{
					return this.strFileName;
				}
			}
			private string strFileSize;
			public string FileSize
			{
				get
				{
					return this.strFileSize;
				}
			}
			private string strNick;
			public string Nick
			{
				get
				{
					return this.strNick;
				}
			}
			private string strProgress;
			public string Progress
			{
				get
				{
					return this.strProgress;
				}
			}
			private string strStatus;
			public string Status
			{
				get
				{
					return this.strStatus;
				}
			}
			private string strSpeed;
			public string Speed
			{
				get
				{
					return this.strSpeed;
				}
			}
			private string strDownloadedOverTotal;
			public string DownloadedOverTotal
			{
				get
				{
					return this.strDownloadedOverTotal;
				}
			}
			private string strTimeRemaining;
			public string TimeRemaining
			{
				get
				{
					return this.strTimeRemaining;
				}
			}
			private bool bResumable;
			public bool Resumable
			{
				get
				{
					return this.bResumable;
				}
			}
			public DCCFileTransferEventArgs(string fname, string fsize, string progress, string status, string speed, string downloadedovertotal, string timeremaining, bool resumable, string nick)
			{
				this.strFileName = fname;
				this.strFileSize = fsize;
				this.strNick = nick;
				this.strProgress = progress;
				this.strStatus = status;
				this.strSpeed = speed;
				this.strDownloadedOverTotal = downloadedovertotal;
				this.strTimeRemaining = timeremaining;
				this.bResumable = resumable;
			}
		}
	
		public class DCCUnauthoirzedFileTransferEventArgs:EventArgs
		{
			private DCCFileTransfer ftTransfer;
			public DCCFileTransfer Transfer
			{
				get
				{
					return this.ftTransfer;
				}
			}
			public DCCUnauthoirzedFileTransferEventArgs(DCCFileTransfer ft)
			{
				this.ftTransfer = ft;
			}
		}

		public class DCCFileTransferAddedEventArgs
		{
			private DCCFileTransfer ftTransfer;
			public DCCFileTransfer Transfer
			{
				get
				{
					return this.ftTransfer;
				}
			}
			public DCCFileTransferAddedEventArgs(DCCFileTransfer ft)
			{
				this.ftTransfer = ft;
			}
		}
		
		/// <summary>
		/// Copies each value out of the transfer's status arguments, so listeners get the state as
		/// it was when the change was reported.
		/// </summary>
		public class DCCFileTransferStatusChangeEventArgs:EventArgs
		{
			private string strFileName;
			private string strNick;
			private string strSize;
			private string strProgress;
			private string strStatusMessage;
			private string strSpeed;
			private string strDownloadedOverTotal;
			private string strTimeRemaining;
			private int intPack;
			private string strTitle;
			private int intTransferID;
			private int intPercentCompleted;
			private DCCFileTransfer.TRANSFER_STATUS tsStatus;
			private int intTimesResumed;
			private bool bResumable;
			public int PercentCompleted
			{
				get
				{
					return this.intPercentCompleted;
				}
			}
			public int TimesResumed
			{
				get
				{
					return this.intTimesResumed;
				}
			}
			public bool Resumable
			{
				get
				{
					return this.bResumable;
				}
			}
			public int TransferID
			{
				get
				{
					return this.intTransferID;
				}
			}
			public string FileName
			{
				get
				{
					return this.strFileName;
				}
			}
			public string Nick
			{
				get
				{
					return this.strNick;
				}
			}
			public string Size
			{
				get
				{
					return this.strSize;
				}
			}
			public string Progress
			{
				get
				{
					return this.strProgress;
				}
			}
			public string StatusMessage
			{
				get
				{
					return this.strStatusMessage;
				}
			}
			public DCCFileTransfer.TRANSFER_STATUS StatusType 
			{
				get
				{
					return this.tsStatus;
				}
			}
			public string Speed
			{
				get
				{
					return this.strSpeed;
				}
			}
			public string DownloadedOverTotal
			{
				get
				{
					return this.strDownloadedOverTotal;
				}
			}
			public string TimeRemaining
			{
				get
				{
					return this.strTimeRemaining;
				}
			}
			public int Pack
			{
				get
				{
					return this.intPack;
				}
			}
			public string Title
			{
				get
				{
					return this.strTitle;
				}
			}
			public DCCFileTransferStatusChangeEventArgs(DCCFileTransfer.DCCFileTransferStatusEventArgs e)
			{
				this.strFileName = e.FileName;
				this.strNick = e.Nick;
				this.strSize = e.Size;
				this.strProgress = e.Progress;
				this.strStatusMessage = e.StatusMessage;
				this.tsStatus = e.StatusType;
				this.strSpeed = e.Speed;
				this.strDownloadedOverTotal = e.DownloadedOverTotal;
				this.strTimeRemaining = e.TimeRemaining;
				this.intPack = e.Pack;
				this.strTitle = e.Title;
				this.intTransferID = e.TransferID;
				this.intPercentCompleted = e.PercentCompleted;
				this.bResumable = e.Resumable;
				this.intTimesResumed = e.TimesResumed;
			}
		}

		/// <summary>
		/// TID is the transfer id, so the caller can build the removal request for the right nick
		/// and network.
		/// </summary>
		public class RemoveRemoteQueueEventArgs:EventArgs
		{
			private string strNick;
			public string Nick
			{
				get
				{
					return this.strNick;
				}
			}
			private string strNetwork;
			public string Network
			{
				get
				{
					return this.strNetwork;
				}
			}
			private int intTID;
			public int TID
			{
				get
				{
					return this.intTID;
				}
			}
			public RemoveRemoteQueueEventArgs(string nick, string network, int id)
			{
				this.strNick = nick;
				this.strNetwork = network;
				this.intTID = id;
			}
		}

		public class RequestTimeOutEventArgs:EventArgs
		{
			private string strNick;
			public string Nick
			{
				get
				{
					return this.strNick;
				}
			}
			private string strNetwork;
			public string Network
			{
				get
				{
					return this.strNetwork;
				}
			}
			private int intTID;
			public int TID
			{
				get
				{
					return this.intTID;
				}
			}
			public RequestTimeOutEventArgs(string nick, string network, int id)
			{
				this.strNick = nick;
				this.strNetwork = network;
				this.intTID = id;
			}
		}

		public class DCCFileTransferRequestEventArgs:EventArgs
		{
			private DCCFileTransfer ftRequest;
			public DCCFileTransfer TransferRequest
			{
				get
				{
					return this.ftRequest;
				}
			}
			public DCCFileTransferRequestEventArgs(DCCFileTransfer ftR)
			{
				this.ftRequest = ftR;
			}
		}	

		/// <summary>
		/// Carries the message from GetResumeMessage together with the network, nick and id, so the
		/// caller can send the resume request to the right user.
		/// </summary>
		public class DCCFileTransferRequestResumeEventArgs:EventArgs
		{
			private string strResumeMessage;
			private string strResumeNetwork;
			private int intResumeID;
			private string strNick;
			public int ResumeID
			{
				get
				{
					return this.intResumeID;
				}
			}
			public string ResumeNick
			{
				get
				{
					return this.strNick;
				}
			}
			public string ResumeMessage
			{
				get
				{
					return this.strResumeMessage;
				}
			}
			public string ResumeNetwork
			{
				get
				{
					return this.strResumeNetwork;
				}
			}
			public DCCFileTransferRequestResumeEventArgs(string network, string message, int tid, string nick)
			{
				this.intResumeID = tid;
				this.strResumeMessage = message;
				this.strResumeNetwork = network;
				this.strNick = nick;
			}
		}
		#endregion
	}
}
