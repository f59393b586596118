/*
 * Downloads one file offered over DCC, from queueing through request, connection and data arrival
 * to completion, and reports its progress to listeners. Each state change stores a TRANSFER_STATUS
 * plus a message and raises OnTransferStatusChange with a snapshot of the display fields.
 * DCCFileTransferDetails must run before Start or Resume, because it fixes the local path, reads
 * free disk space and creates the ClientSocket whose Connected, DataArrival and Closed handlers
 * write bytes to a FileStream and update progress. Two timers drive retries: tmrMonitor is a
 * one-shot watchdog armed by RequestFile, Start, Resume and Closed, and tmrCountDown ticks once a
 * second before a fresh request. Once Closed has handled a COMPLETED status, the bCompleted latch
 * makes RequestFile, Start, CancelTransfer, PauseTransfer and both timer handlers return at once.
 */
using System;
using System.IO;
using System.Timers;
using System.Windows.Forms;

using SocketDotNet; //Using our Socket component

namespace DownloadHandler 
{	
	public class DCCFileTransfer 
	{	
        	
        #region Events
        /// <summary>
        /// Raised through ChangeStatus, each time with a newly built snapshot of the current
        /// display fields.
        /// </summary>
        public event DCCFileTransferStatusChangeEventHandler OnTransferStatusChange;
        public event DCCFileTransferResumeEventHandler OnTransferResume;
        public event DCCFileTransferCompleteEventHandler OnTransferComplete;
        public event DCCFileTransferStopEventHandler OnTransferStop;
        /// <summary>
        /// Raised by RequestFile after the request watchdog has been armed.
        /// </summary>
        public event EventHandler OnTransferRequest;
        /// <summary>
        /// Raised when the monitor fires while the status is still REQUESTING, before the countdown
        /// to the next request starts.
        /// </summary>
        public event EventHandler OnRequestTimedOut;
        /// <summary>
        /// Raised when the monitor fires with no retries left; the transfer then stays TIMEDOUT and
        /// no countdown is started.
        /// </summary>
        public event EventHandler OnRetryTimedOut;
        /// <summary>
        /// Raised by CancelTransfer only when the transfer being cancelled is REMOTELY_QUEUED.
        /// </summary>
        public event EventHandler RemoveTransferFromRemoteQueue;
        #endregion

		#region Private Variables

		//Private declarations
        private const int intMaxRetries = 10;
        /// <summary>
        /// Gates the per-transfer error log written in ErrorOccuring; when false, socket errors
        /// only change the status.
        /// </summary>
        private bool bLogErrors = false;

		/// <summary>
		/// All three intervals are in milliseconds and are copied into tmrMonitor.Interval each
		/// time the watchdog is armed, so a new value takes effect at the next arming.
		/// </summary>
		private int intReconnectInterval = 60000; //60 seconds
		private int intConnectInterval = 60000; //60 seconds
		/// <summary>
		/// How long RequestFile waits in REQUESTING before the monitor treats the request as timed
		/// out.
		/// </summary>
		private int intRequestInterval = 180000; //3 minutes
		/// <summary>
		/// Retry budget: DataArrival refills it to intMaxRetries whenever bytes arrive, and each
		/// automatic re-request decrements it; at zero the monitor gives up with TIMEDOUT.
		/// </summary>
		private int intTotalRetries = intMaxRetries; //Total retries
        private int intPercentCompleted = 0;
        /// <summary>
        /// Seconds left on the countdown shown in the status message; set to 60 by the monitor and
        /// counted down by tmrCountDown.
        /// </summary>
        private int intCountDown = 0;

		private string strFileName;
		private string strDefaultDirectory;
		private string strNick;
		private string strSpeed;
		private int intPack;
		private string strTitle;
		private string strTimeRemaining;
		private string strServerDirectory;
		/// <summary>
		/// Full local path used for every disk operation; rebuilt by the FileName setter and by
		/// DCCFileTransferDetails.
		/// </summary>
		private string strFileAndDirectoryName;
		private string strKBytesReceivedOverKBytesTotal;
		private TRANSFER_STATUS tsStatus;
		private string strProgress;
		private string strNetwork;
        private string strStatusMessage = "";
		private DateTime dtDoneDT;
        private ClientSocket sckFileTransfer;
        private string strSize;
		/// <summary>
		/// Set once in DCCFileTransferDetails and handed to OnTransferComplete as the start of the
		/// whole download.
		/// </summary>
		private DateTime dtStartDT;
		private string strIP;
		private string strTrigger;
		private SERVER_TYPE stServerType;
        
        private System.Timers.Timer tmrMonitor;
        private System.Timers.Timer tmrCountDown;

		/// <summary>
		/// Byte offset reached in the file; Resume sets it to the resume position so progress
		/// counts from there.
		/// </summary>
		private long lBytesReceived;
		private long lBytesTotal;
		private double dbKBytesReceived;
		private double dbKBytesTotal;
		private double dbKBytesPerSecond;
		/// <summary>
		/// KB received since the speed baseline; Resume zeroes it, and DataArrival divides it by
		/// the seconds since dtStartTime.
		/// </summary>
		private double dbTempKBReceived;
        /// <summary>
        /// Free space on the target drive, compared against remaining bytes divided by 1024 and
        /// reduced by each chunk written.
        /// </summary>
        private float flCurrentDiskSpace;
		/// <summary>
		/// Speed baseline, reset by each Start and Resume, unlike dtStartDT.
		/// </summary>
		private DateTime dtStartTime;

        /// <summary>
        /// Set only in Closed for a COMPLETED transfer and never cleared.
        /// </summary>
        private bool bCompleted = false;

		private FileStream fsFileTransfer;

		/// <summary>
		/// When true for an FSERVE transfer, DCCFileTransferDetails rebuilds the server folder tree
		/// under a folder named after the nick.
		/// </summary>
		private bool bKeepFServeDirStructure;
		/// <summary>
		/// Decides whether Connected may write over an existing file of the same name and whether
		/// CanResume can return true.
		/// </summary>
		private bool bIsResumable = true;
		private int intPort;
		private int intTimesResumed;
		private int intTransferID;
		#endregion
		
		#region Public Variable Getters and Setters
		/// <summary>
		/// In milliseconds; used when Closed schedules a reconnect after a lost or failed
		/// connection.
		/// </summary>
		public int ReconnectionInterval
		{
			get{return intReconnectInterval;}
			set{intReconnectInterval = value;}
		}

		public int ConnectInterval
		{
			get{return intConnectInterval;}
			set{intConnectInterval = value;}
		}

		public int RequestInterval
		{
			get{return intRequestInterval;}
			set{intRequestInterval = value;}
		}

        public int TransferID{get{return intTransferID;}}
		public string ServerDirectory{get{return strServerDirectory;}}
		public SERVER_TYPE ServerType{get{return stServerType;}}
		/// <summary>
		/// Built from strDefaultDirectory, which DCCFileTransferDetails may already have moved to a
		/// nested server folder.
		/// </summary>
		public string FullFileName{get{return strDefaultDirectory + "\\" + strFileName;}}
        /// <summary>
        /// The setter also rebuilds the full path, which is how Connected's renaming loop moves the
        /// target file.
        /// </summary>
        public string FileName
        {
            get{return strFileName;}
            set
            {
                strFileName = value;
                RemakeFileAndDirectoryName();
            }
        }
        public string FileSize{get{return strSize;}}
		public string Network{get{return strNetwork;}}
		public string Nick{get{return strNick;}}
		public TRANSFER_STATUS Status{get{return tsStatus;}}
		public string Progress{get{return strProgress;}}
		public string DownloadedOverTotal{get{return strKBytesReceivedOverKBytesTotal;}}
		public long TotalSize{get{return lBytesTotal;}}
        /// <summary>
        /// Unlike FileName, setting this leaves strFileAndDirectoryName as it was until FileName is
        /// set or DCCFileTransferDetails runs.
        /// </summary>
        public string DefaultDirectory
        {
            get{return strDefaultDirectory;}
            set{strDefaultDirectory = value;}
        }
        /// <summary>
        /// The setter raises a status change so listeners receive the new Resumable flag at once.
        /// </summary>
        public bool IsResumable
        {
            get{return bIsResumable;}
            set
            {
                bIsResumable = value;
                ChangeStatus(); //Sets CanResume - which makes column setting easier
            }
        }
        public int PercentCompleted{get{return intPercentCompleted;}}
        public int Port{get{return intPort;}}
		public string Trigger{get{return strTrigger;}}
        public string Title{get{return strTitle;}}
		public int Pack{get{return intPack;}}
		/// <summary>
		/// Reads the socket created in DCCFileTransferDetails, so that method has to have run
		/// first.
		/// </summary>
		public bool IsConnected{get{return sckFileTransfer.Connected;}}
		public int TimesResumed{get{return intTimesResumed;}}
		#endregion
		
        #region Event Constructors
        /// <summary>
        /// Carries what a DCC resume needs: network, port, nick, file name and the byte position to
        /// continue from.
        /// </summary>
        public class DCCFileTransferResumeEventArgs
        {
            private string strFileName;
            private string strNick;
            private string strNetwork;
            private int intPort;
            private long lStartPosition;

            public string FileName
            {
                get{return strFileName;}
            }

            public string Nick
            {
                get{return strNick;}
            }

            public string Network
            {
                get{return strNetwork;}
            }

            public int Port
            {
                get{return intPort;}
            }

            public long StartPosition
            {
                get{return lStartPosition;}
            }

            public DCCFileTransferResumeEventArgs(string network, int port, string nick, string filename, long startposition)
            {
                strNetwork = network;
                strNick = nick;
                strFileName = filename;
                lStartPosition = startposition;
                intPort = port;
            }
        }

        /// <summary>
        /// Immutable snapshot of one transfer's display state, built fresh by ChangeStatus on each
        /// change.
        /// </summary>
        public class DCCFileTransferStatusEventArgs
        {
            private string strFileName;
            private string strNick;
            private string strSize;
            private string strProgress;
            private int intPercentCompleted;
            private string strStatusMessage;
            private string strSpeed;
            private string strDownloadedOverTotal;
            private string strTimeRemaining;
            private int intPack;
            private string strTitle;
            private int intTransferID;
            private int intTimesResumed;
            private TRANSFER_STATUS tsStatus;
            private bool bResumable;

            public int TimesResumed
            {
                get{return intTimesResumed;}
            }

            public int PercentCompleted
            {
                get{return intPercentCompleted;}
            }

            public bool Resumable
            {
                get{return bResumable;}
            }

            public int TransferID
            {
                get{return intTransferID;}
            }

            public string FileName
            {
                get{return strFileName;}
            }

            public string Nick
            {
                get{return strNick;}
            }

            public string Size
            {
                get{return strSize;}
            }

            public string Progress
            {
                get{return strProgress;}
            }

            public string StatusMessage
            {
                get{return strStatusMessage;}
            }

            public TRANSFER_STATUS StatusType
            {
                get{return tsStatus;}
            }

            public string Speed
            {
                get{return strSpeed;}
            }

            public string DownloadedOverTotal
            {
                get{return strDownloadedOverTotal;}
            }

            public string TimeRemaining
            {
                get{return strTimeRemaining;}
            }

            public int Pack
            {
                get{return intPack;}
            }

            public string Title
            {
                get{return strTitle;}
            }

            public DCCFileTransferStatusEventArgs(string filename, string nick, string size, string progress, TRANSFER_STATUS statustype, string speed, 
                                                  string downloadedovertotal, string timeremaining, int pack, string title, string message, int id,
                                                  int percentcompleted, int timesresumed, bool resumable)
            {
                strFileName = filename;
                strNick = nick;
                strSize = size;
                strProgress = progress;
                strStatusMessage = message;
                tsStatus = statustype;
                strSpeed = speed;
                strDownloadedOverTotal = downloadedovertotal;
                strTimeRemaining = timeremaining;
                intPack = pack;
                strTitle = title;
                intTransferID = id;
                intPercentCompleted = percentcompleted;
                intTimesResumed = timesresumed;
                bResumable = resumable;
            }
        }

        /// <summary>
        /// Final details of a finished download; Location is the directory the file was saved in,
        /// not the full path.
        /// </summary>
        public class DCCFileTransferCompleteEventArgs
        {
            private string strFileName;
            private string strNick;
            private string strSpeed;
            private string strTitle;
            private int intTimesResumed;
            private string strLocation;
            private DateTime dtStart;
            private DateTime dtDone;
            private int intID;
            private string strSize;
            private string strNetwork;
            private string strTrigger;
            private string strType;
            private long lSizeInBytes;

            public long SizeInBytes
            {
                get{return lSizeInBytes;}
            }

            public string Size
            {
                get{return strSize;}
            }

            public string Network
            {
                get{return strNetwork;}
            }

            public string Trigger
            {
                get{return strTrigger;}
            }

            public string Type
            {
                get{return strType;}
            }

            public int ID
            {
                get{return intID;}
            }

            public string FileName
            {
                get{return strFileName;}
            }

            public string Nick
            {
                get{return strNick;}
            }

            public string Title
            {
                get{return strTitle;}
            }

            public int TimesResumed
            {
                get{return intTimesResumed;}
            }

            public string Location
            {
                get{return strLocation;}
            }

            public DateTime StartDT
            {
                get{return dtStart;}
            }

            public DateTime DoneDT
            {
                get{return dtDone;}
            }

            public string Speed
            {
                get{return strSpeed;}
            }

            public DCCFileTransferCompleteEventArgs(string filename, string nick, string title, int timesresumed, string speed, 
                                                    string location, DateTime startdate, DateTime donedate, int id, string size,
                                                    string network, string trigger, SERVER_TYPE type, long sizeinbytes)
            {
                strFileName = filename;
                strNick = nick;
                strSpeed = speed;
                strTitle = title;
                intTimesResumed = timesresumed;
                strLocation = location;
                dtStart = startdate;
                dtDone = donedate;
                intID = id;
                strSize = size;
                strNetwork = network;
                strTrigger = trigger;
                // The server type is passed on as its enum name text.
                strType = type.ToString();
                lSizeInBytes = sizeinbytes;
            }
        }
        #endregion

        #region Event Delegates
        /// <summary>
        /// Every handler receives the DCCFileTransfer itself as sender.
        /// </summary>
        public delegate void DCCFileTransferStatusChangeEventHandler(object sender, DCCFileTransferStatusEventArgs e);
        public delegate void DCCFileTransferResumeEventHandler(object sender, DCCFileTransferResumeEventArgs e);
        public delegate void DCCFileTransferCompleteEventHandler(object sender, DCCFileTransferCompleteEventArgs e);
        public delegate void DCCFileTransferStopEventHandler(object sender, EventArgs e);
        #endregion

        #region Transfer Status Enum
        /// <summary>
        /// Numbering starts at 1, so the zero value left by the parameterless constructor names no
        /// member.
        /// </summary>
        public enum TRANSFER_STATUS
        {
            DOWNLOADING = 1,
            PAUSED = 2,
            REQUESTING = 3,
            STOPPED = 4,
            CANCELED = 5,
            CONNECTED = 6,
            COMPLETED = 7,
            RESUMING = 8,
            RESUMING_FAILURE = 9,
            CONNECTION_LOST = 10,
            CONNECTION_FAILURE = 11,
            UNDER_MIN_SPEED = 12,
            LOCALLY_QUEUED = 13,
            REMOTELY_QUEUED = 14,
            SEARCHING = 15,
            CONNECTING = 16,
            CONNECTING_FAILURE = 17,
            INSUFFICIENT_DISK_SPACE = 18,
            ATTEMPTING_TO_CONNECT = 19,
            ATTEMPTING_TO_RECONNECT = 20,
            TIMEDOUT = 21
        }
        #endregion
		
		#region DCCFileTransfer Constructor
		/// <summary>
		/// Only records the offer and builds the timers; the local path, file size and socket are
		/// set later by DCCFileTransferDetails.
		/// </summary>
		public DCCFileTransfer(string title, int pack, string filename, string directory, string size, string nick, string network, string downloadfolder, string trigger, SERVER_TYPE st, int id, bool keepstruct)
		{
			strDefaultDirectory = downloadfolder;
			bKeepFServeDirStructure = keepstruct;
			strTitle = title;
			strNetwork = network;
			strNick = nick;
			strSize = size;
			intTransferID = id;
			strTrigger = trigger;
			intPack = pack;
			strServerDirectory = directory;
            
            // Path and wildcard characters are removed and spaces become underscores, so "my dir/a
            // b?.txt" becomes "my_dira_b.txt".
            strFileName = CheckFileName(filename).Replace(" ", "_");
			stServerType = st;

            if (stServerType == SERVER_TYPE.FSERVE) 
            {
                bIsResumable = true;
            }
            
			strProgress = "0 %";
			intTimesResumed = 0;
			// Every new transfer starts locally queued until RequestFile or Start moves it on.
			tsStatus = TRANSFER_STATUS.LOCALLY_QUEUED;
            
            // Both timers are created stopped; handlers are attached once here, so later code only
            // sets Interval and AutoReset and starts them.
            tmrCountDown = new System.Timers.Timer();
            tmrCountDown.Elapsed += new ElapsedEventHandler(tmrCountDown_Elapsed);

			tmrMonitor = new System.Timers.Timer();
			tmrMonitor.Elapsed += new ElapsedEventHandler(tmrMonitor_Elapsed);
        }
        #endregion

		#region Basic Constructor
		/// <summary>
		/// Creates no timers and no socket, leaving every field at its default.
		/// </summary>
		public DCCFileTransfer()
		{
		}
		#endregion
	
		#region Get Status Public Method
        /// <summary>
        /// Only five statuses have display text here; any other status yields an empty string.
        /// </summary>
        public string GetStatus()
        {
            switch (tsStatus) 
            {
                case TRANSFER_STATUS.LOCALLY_QUEUED: return "Locally Queued";
                case TRANSFER_STATUS.PAUSED: return "Paused";
                case TRANSFER_STATUS.REQUESTING: return "Requesting";
                case TRANSFER_STATUS.DOWNLOADING: return "Downloading";
                case TRANSFER_STATUS.COMPLETED: return "Completed";
            }
            return "";
        }
		#endregion

		#region Request File Public Method
        /// <summary>
        /// Asks for the file again and arms a one-shot watchdog; if nothing stops tmrMonitor within
        /// RequestInterval, its REQUESTING case reports a request timeout.
        /// </summary>
        public void RequestFile()
        {
            if (bCompleted)
            {
                return;
            }

            StopTimers();

            strStatusMessage = "Requesting";
            tsStatus = TRANSFER_STATUS.REQUESTING;
            ChangeStatus();

            // One-shot, so the watchdog fires at most once per arming.
            tmrMonitor.AutoReset = false;
            tmrMonitor.Interval = intRequestInterval;
            tmrMonitor.Start();

            if (OnTransferRequest != null)
            {
                OnTransferRequest(this, new EventArgs());
            }
        }
		#endregion

        #region Load Transfer Public Method
        /// <summary>
        /// Takes the total size from the file already on disk, or 0 if there is none, and
        /// recomputes the progress text from lBytesReceived.
        /// </summary>
        public void LoadTransfer()
        {
            long lFileSize = 0;
            
            FileInfo fiFile;

            if (File.Exists(strFileAndDirectoryName))
            {
                fiFile = new FileInfo(strFileAndDirectoryName);
                lFileSize = fiFile.Length;
            }
            
            lBytesTotal = lFileSize;
            // Long division, so the total is in whole KB: 1500 bytes gives 1.
            dbKBytesTotal = lBytesTotal / 1024;
            strKBytesReceivedOverKBytesTotal = dbKBytesReceived.ToString() + "KB/" + dbKBytesTotal.ToString() + "KB";
    
            long lPercentCompleted = 0;
            if (lBytesTotal > 0) 
            {
                // Integer percent, truncated: 999 of 1000 bytes gives 99, and the zero check
                // avoids dividing by an empty total.
                lPercentCompleted = (lBytesReceived * 100) / lBytesTotal;
            }

            intPercentCompleted = (int)lPercentCompleted;
            strProgress = lPercentCompleted + "%";
        }
        #endregion

		#region DCCTransfer Details Public Method
		/// <summary>
		/// Receives the offer's address, port, name and size, resolves the local folder and full
		/// path, measures free space and creates the socket Start and Resume connect with.
		/// </summary>
		public void DCCFileTransferDetails(string ip, int port, string filename, long filesize)
		{
            intPort = port;
            strIP = ip;

            // With bCreate true a missing folder is created and true returned, so the Downloads
            // fallback runs only if the check reports the folder missing.
            if (CheckDirectoryExists(strDefaultDirectory, true) == false) 
            {
                string strDownloads = Directory.GetCurrentDirectory() + "\\Downloads";
                if (Directory.Exists(strDownloads) == false) 
                {
                    Directory.CreateDirectory(strDownloads);
                }
                strDefaultDirectory = strDownloads;
            }

            strFileName = CheckFileName(filename).Replace(" ", "_");

            string strPath;

            // For an FSERVE transfer with structure kept, the file goes into default folder, then
            // a nick folder, then the cleaned server path.
            if (stServerType == SERVER_TYPE.FSERVE && bKeepFServeDirStructure)
            {
                //This creates the default top directory - usually a merging of nick and Filename
                string strDir = CheckFileName(strNick);

                if (strServerDirectory.StartsWith(@"\"))
                {
                    strServerDirectory = strServerDirectory.Remove(0, 1);
                }

                // Strips empty, dot-only and drive parts, so "pub\..\films" becomes "pub\films".
                strServerDirectory = GetRelativeServerDirectory(strServerDirectory);

                strPath = strDefaultDirectory + "\\" + strDir + "\\" + strServerDirectory;

                // An existing folder tree is reused as is; otherwise each level is created below.
                if (Directory.Exists(strPath)) 
                {
                    strDefaultDirectory = strPath;
                }
                else
                {
                    // Creates the nick folder, then walks the server path one part at a time,
                    // creating each subfolder and appending it to strDefaultDirectory.
                    DirectoryInfo diPathDir = new DirectoryInfo(strDefaultDirectory);
                    diPathDir.CreateSubdirectory(strDir);

                    if (strDefaultDirectory.EndsWith(@"\")) 
                    {
                        strDefaultDirectory = strDefaultDirectory.Remove(strDefaultDirectory.Length - 1, 1);
                    }
                    strDefaultDirectory = strDefaultDirectory + @"\" + strDir;

                    //Go through the rest of the directories, and make them - and change directory to it
                    string[] strDirs = strServerDirectory.Split('\\');
                    foreach (string strSubDir in strDirs)
                    {
                        //Sometimes there are two slashes, and thats causes an empty string to be "Made"
                        if (strSubDir != "")
                        {
                            diPathDir = new DirectoryInfo(strDefaultDirectory);
                            diPathDir.CreateSubdirectory(strSubDir);

                            strDefaultDirectory = strDefaultDirectory + "\\" + strSubDir;
                        }
                    }
                }
            }

            // Trailing and leading backslashes are trimmed so joining with a single "\\" gives one
            // separator.
            if (strDefaultDirectory.EndsWith(@"\")) 
            {
                strDefaultDirectory = strDefaultDirectory.Remove(strDefaultDirectory.Length - 1, 1);
            }

            if (strFileName.StartsWith(@"\")) 
            {
                strFileName = strFileName.Remove(0, 1);
            }

            strFileAndDirectoryName = strDefaultDirectory + "\\" + strFileName;
    
            //Calculate Free Disk Space
            string strRoot = Directory.GetDirectoryRoot(strFileAndDirectoryName);
            // Free space is read once here and then tracked by subtraction in DataArrival instead
            // of being queried again.
            FreeSpace.DiskFreeSpace dfsFreeSpace = new FreeSpace.DiskFreeSpace(strRoot);
            flCurrentDiskSpace = dfsFreeSpace.FreeKB;
            //End Calculating Disk Space
    
            lBytesTotal = filesize;
            // Floating division keeps the fraction for the size text: 1536000 bytes gives 1500 KB,
            // which GetFileSize shows as "1.5 MB".
            dbKBytesTotal = (lBytesTotal / 1024.0);
            strKBytesReceivedOverKBytesTotal = dbKBytesReceived.ToString() + "KB/" + dbKBytesTotal.ToString() + "KB";
            strSize = GetFileSize(dbKBytesTotal);
            dtStartDT = DateTime.Now;
            if (strTitle == "???")
            {
                strTitle = "[No Title]";
            }

            // The socket handlers are attached here, so Start, Resume and CloseConnection rely on
            // this method having run.
            sckFileTransfer = new ClientSocket();
            sckFileTransfer.ConnectSuccess += new System.EventHandler(Connected);
            sckFileTransfer.ErrorOccuring += new ClientSocket.ErrorEventHandler(ErrorOccuring);
            sckFileTransfer.DataArrival += new System.EventHandler(DataArrival);
            sckFileTransfer.Closed += new System.EventHandler(Closed);
        }
		#endregion

		#region Get Relative Server Directory
        /// <summary>
        /// Splits on both slash kinds, drops empty parts, parts made only of dots and spaces and
        /// any part containing a colon, and rejoins the rest with backslashes; "C:\a\\.\b" becomes
        /// "a\b".
        /// </summary>
        private static string GetRelativeServerDirectory(string strDirectory)
        {
            string[] strParts = strDirectory.Split(new char[] {'\\', '/'}, StringSplitOptions.RemoveEmptyEntries);
            string strResult = "";

            foreach (string strPart in strParts)
            {
                //Parts made only of dots (like "." or "..") would leave the download folder
                if (strPart.Trim('.', ' ') == "" || strPart.IndexOf(':') != -1)
                {
                    continue;
                }

                // The first kept part starts the result so it never begins with a separator.
                strResult = (strResult == "") ? strPart : strResult + "\\" + strPart;
            }

            return strResult;
        }
		#endregion

		#region Check File Name
        /// <summary>
        /// Splits on path and wildcard characters and concatenates the pieces, so "x/y:z" becomes
        /// "xyz"; dots and spaces stay.
        /// </summary>
        private string CheckFileName(string strTempFileName)
        {
            char[] CharFileSep = new char[] {'\\', '/', ':', '*', '?', '<', '>', '|'};
            string[] strNoDir = strTempFileName.Split(CharFileSep);
            string strNewFileName = "";

            foreach (string strPart in strNoDir)
            {
                strNewFileName += strPart;
            }

            strTempFileName = strNewFileName;
            return strTempFileName;
        }
		#endregion

		#region Queue Public Methods
		/// <summary>
		/// Stops any pending watchdog or countdown so a timer cannot move the queued transfer on by
		/// itself.
		/// </summary>
		public void TooManyTransfers()
		{
            StopTimers();

            strStatusMessage = "Locally Queued";
            tsStatus = TRANSFER_STATUS.LOCALLY_QUEUED; 
            ChangeStatus();
        }

		/// <summary>
		/// Raises a status change only when the status actually changes, so repeated notices do not
		/// flood listeners.
		/// </summary>
		public void AlreadyQueued()
		{
            StopTimers();
            
            if (tsStatus != TRANSFER_STATUS.REMOTELY_QUEUED) 
            {
                strStatusMessage = "Remotely Queued";
                tsStatus = TRANSFER_STATUS.REMOTELY_QUEUED;
                ChangeStatus();
            }
        }

        /// <summary>
        /// Unlike AlreadyQueued, always raises a status change.
        /// </summary>
        public void RemotelyQueued()
        {
            StopTimers();

            strStatusMessage = "Remotely Queued";
            tsStatus = TRANSFER_STATUS.REMOTELY_QUEUED;
            ChangeStatus();
        }
		#endregion

        #region StopAllRunningTimers
        /// <summary>
        /// Called before each new phase so a timer left from an earlier phase cannot fire into it.
        /// </summary>
        private void StopTimers()
        {
            if (tmrMonitor.Enabled)
            {
                tmrMonitor.Stop();
            }

            if (tmrCountDown.Enabled)
            {
                tmrCountDown.Stop();
            }
        }
		#endregion

		#region Get Local Unique FileName
        /// <summary>
        /// Inserts " (1)" before the last dot: "movie.avi" becomes "movie (1).avi", "a.b.c" becomes
        /// "a.b (1).c" and "readme" becomes "readme (1)".
        /// </summary>
        public string GetUniqueFileName(string ofname)
        {
            int intDotPos = ofname.LastIndexOf(".");

            if (intDotPos != -1)
            {
                int intExtLength = ofname.Length - intDotPos;
                string strExtension = ofname.Substring(intDotPos, intExtLength);
                ofname = ofname.Remove(intDotPos, intExtLength) + " (1)";
                ofname += strExtension;
            }
            else
            {
                ofname += " (1)";
            }

            return ofname;
        }
		#endregion

		#region Start Public Method
		/// <summary>
		/// Connects to the offered address and arms a one-shot watchdog for ConnectInterval;
		/// Connected stops it when the connection succeeds.
		/// </summary>
		public void Start()
		{
            if (bCompleted)
            {
                return;
            }

            StopTimers();

            strStatusMessage = "Connecting";
            tsStatus = TRANSFER_STATUS.CONNECTING;
            ChangeStatus();

            // Resets the speed baseline for this connection.
            dtStartTime = DateTime.Now;

            try
            {
                sckFileTransfer.Connect(strIP, intPort);

                tmrMonitor.AutoReset = false;
                tmrMonitor.Interval = intConnectInterval;
                tmrMonitor.Start();
            }
            catch
            {
                // A connection attempt that throws leaves no timer running, so nothing retries
                // from this state by itself.
                strStatusMessage = "Unable to connect";
                tsStatus = TRANSFER_STATUS.CONNECTING_FAILURE;
                ChangeStatus();
            }
        }
		#endregion

		#region Change Status
		/// <summary>
		/// Copies every display field into new event args, so listeners see the state as of this
		/// call.
		/// </summary>
		private void ChangeStatus()
		{
            if (OnTransferStatusChange != null) 
            {
                OnTransferStatusChange(this, new DCCFileTransferStatusEventArgs(strFileName, strNick, strSize, strProgress, tsStatus, strSpeed, strKBytesReceivedOverKBytesTotal, strTimeRemaining, intPack, strTitle, strStatusMessage, intTransferID, intPercentCompleted, intTimesResumed, bIsResumable));
            }
        }
		#endregion

		#region Get File Size
		/// <summary>
		/// Takes a size in KB: 1536 gives "1.5 MB", 512 gives "512.0 KB", and exactly 1024 stays
		/// "1024.0 KB" because the test is strictly greater.
		/// </summary>
		public static string GetFileSize(double dbFileSize)
		{
            string strReturn = "";
            
            if (dbFileSize > 1024) 
            {
                strReturn = (dbFileSize/1024).ToString("0.0") + " MB"; //Converts to MB
            } 
            else 
            {
                strReturn = dbFileSize.ToString("0.0") + " KB";
            }
            
            return strReturn; 
		}
		#endregion

		#region Resume Public Method
        /// <summary>
        /// Reconnects on the given port to continue from startpos; the RESUMING status makes
        /// Connected open the file for appending instead of recreating it.
        /// </summary>
        public void Resume(string filename, int port, long startpos)
        {
            StopTimers();

            intPort = port;

            strStatusMessage = "Resuming";
            tsStatus = TRANSFER_STATUS.RESUMING;
            ChangeStatus();

            // Progress and the remaining-time estimate count from the resume point, not from zero.
            lBytesReceived = startpos;
            // Counted when the attempt starts, whether or not the connection then succeeds.
            intTimesResumed++;
            dtStartTime = DateTime.Now;
            // Only bytes from this session count toward the speed measured from the new
            // dtStartTime.
            dbTempKBReceived = 0;
            try
            {
                sckFileTransfer.Connect(strIP, intPort);

                tmrMonitor.AutoReset = false;
                tmrMonitor.Interval = intConnectInterval;
                tmrMonitor.Start();
            }
            catch
            {
                strStatusMessage = "Unable to resume file";
                tsStatus = TRANSFER_STATUS.RESUMING_FAILURE;
                ChangeStatus();
            }
        }
		#endregion

		#region Socket Error Occuring
        /// <summary>
        /// Optionally appends error details to Logs\TransferError -&lt;id&gt;.log under the current
        /// folder, then marks the transfer as a connection failure.
        /// </summary>
        private void ErrorOccuring(object sender, ClientSocket.ErrorEventArgs e)
        {
            if (bLogErrors)
            {
                //Error Logging
                string strLogMessage = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "] [" + strNetwork + "]" + e.Error.Message + "\n" + e.Error.Source + "\n" + e.Error.StackTrace + "\n" + strIP + " " + strNick + " " + intPort.ToString() + " " + strSpeed;

                StreamWriter swLog;
                
                // The Logs folder is created only when the log file is missing; otherwise the
                // existing file is appended to.
                if (!File.Exists("Logs\\TransferError -" + TransferID.ToString() + ".log")) 
                {
                    DirectoryInfo diDir = new DirectoryInfo(".");
                    diDir.CreateSubdirectory("Logs");
                    
                    swLog = File.CreateText("Logs\\TransferError -" + TransferID.ToString() + ".log");
                } 
                else 
                {
                    swLog = File.AppendText("Logs\\TransferError -" + TransferID.ToString() + ".log");
                }

                swLog.WriteLine(strLogMessage);
                swLog.WriteLine(swLog.NewLine);
                swLog.Close();
            }

            // No status event is raised here; if the socket then closes in this state, Closed
            // reports it and schedules a reconnect.
            tsStatus = TRANSFER_STATUS.CONNECTION_FAILURE;
        }
		#endregion

		#region Remake File And Directory Name
        /// <summary>
        /// Keeps the full path in step with strDefaultDirectory and strFileName.
        /// </summary>
        private void RemakeFileAndDirectoryName()
        {
            strFileAndDirectoryName = strDefaultDirectory + "\\" + strFileName;
        }
		#endregion
        
		#region Socket Connected
		/// <summary>
		/// Stops the connect watchdog, then opens the target file in the mode the current status
		/// calls for before switching to CONNECTED.
		/// </summary>
		private void Connected(object sender, EventArgs e)
		{
            StopTimers();

            // A pause or cancel that arrived during connecting wins: the fresh connection is
            // closed and no file is opened.
            if (tsStatus == TRANSFER_STATUS.PAUSED || tsStatus == TRANSFER_STATUS.CANCELED)
            {
                sckFileTransfer.Close();
                return;
            }

            // Any stream left from an earlier connection is closed before a new one is opened.
            if (fsFileTransfer != null)
            {
                fsFileTransfer.Close();
            }

            if (tsStatus == TRANSFER_STATUS.RESUMING) 
            {
                // Appends to the partial file so the resumed bytes follow what is already on disk.
                fsFileTransfer = File.Open(strFileAndDirectoryName, FileMode.Append, FileAccess.Write, FileShare.Read);
            }
            else if (tsStatus == TRANSFER_STATUS.CONNECTING)
            {
                // A non-resumable transfer never writes over an existing file: the name gets "
                // (1)" added until it is free, so a second clash gives "movie (1) (1).avi".
                if (File.Exists(strFileAndDirectoryName) && !bIsResumable)
                {
                    while (File.Exists(strFileAndDirectoryName))
                    {
                        FileName = GetUniqueFileName(strFileName); //Until no earlier copy has the name
                    }
                    fsFileTransfer = File.Open(strFileAndDirectoryName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                }
                else
                {
                    // Resumable or new: FileMode.Create truncates any existing file at the path
                    // and starts it again.
                    fsFileTransfer = File.Open(strFileAndDirectoryName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                }
            }
            
            strStatusMessage = "Connected";
            tsStatus = TRANSFER_STATUS.CONNECTED;
            ChangeStatus();
        }
		#endregion

		#region Socket Data Arrival
		/// <summary>
		/// Handles each chunk: checks disk space, writes it, updates speed, remaining time and
		/// percent, and finishes when the received count equals the total.
		/// </summary>
		private void DataArrival(object sender, EventArgs e)
		{
            if (tsStatus == TRANSFER_STATUS.PAUSED || tsStatus == TRANSFER_STATUS.CANCELED)
            {
                return; //Just in case called after Pausing or Cancelling
            }

			//Timer Monitor - Gets the Total Retries back to 10
			intTotalRetries = intMaxRetries;
		
			byte[] btData = sckFileTransfer.GetArrivedData();
			int intBytesReceived = btData.Length;

            // Remaining bytes in whole KB: 10485760 bytes left gives 10240, so with under 10240 KB
            // free the transfer stops as INSUFFICIENT_DISK_SPACE and Closed reports it.
            if (flCurrentDiskSpace < (lBytesTotal-lBytesReceived)/1024) 
            {
                tsStatus = TRANSFER_STATUS.INSUFFICIENT_DISK_SPACE;
                CloseConnection();
                return;
            }
        
            // When the stream cannot be written the chunk is dropped without updating counters or
            // status.
            if (fsFileTransfer.CanWrite) 
            {
                fsFileTransfer.Write(btData, 0, btData.Length);
            } 
            else
            {
                return;
            }

            DateTime dtNow = DateTime.Now;
            lBytesReceived += intBytesReceived;
            dbTempKBReceived += (intBytesReceived/1024.0);
            // Long division, so the KB shown are whole: 1535 bytes gives 1.
            dbKBytesReceived = (lBytesReceived/1024);
            
            TimeSpan diffDT = dtNow - dtStartTime;

            // On the first chunk with no elapsed time, the KB received stand in for the speed,
            // avoiding a division by zero.
            if (diffDT.TotalSeconds == 0)
            {
                dbKBytesPerSecond = dbTempKBReceived;
            }
            else
            {
                dbKBytesPerSecond = (dbTempKBReceived/diffDT.TotalSeconds);
            }
        
            strSpeed = dbKBytesPerSecond.ToString("0.0") + " KB/s";
            long lSeconds = 0;
            long lKBytesToGo = (lBytesTotal-lBytesReceived)/1024;

            if (dbKBytesPerSecond > 0)
            {
                // KB left divided by KB per second: 2048 KB left at 128.0 KB/s (512 KB in 4 s)
                // gives 16 s, shown as "00h 00m 16s".
                lSeconds = (long)(lKBytesToGo / dbKBytesPerSecond);
            }
            else
            {
                // With no measured speed the estimate assumes 1 KB per second.
                lSeconds = lKBytesToGo;
            }

            TimeSpan tsRemaining = TimeSpan.FromSeconds(lSeconds);
            // Under a day the text has hours, minutes and seconds; 100000 s becomes "01d 03h 46m
            // 40s".
            if (tsRemaining.Days < 1)
            {
                strTimeRemaining = tsRemaining.Hours.ToString("00") + "h " + tsRemaining.Minutes.ToString("00") + "m " + tsRemaining.Seconds.ToString("00") + "s";
            }
            else
            {
                strTimeRemaining = tsRemaining.Days.ToString("00") + "d " + tsRemaining.Hours.ToString("00") + "h " + tsRemaining.Minutes.ToString("00") + "m " + tsRemaining.Seconds.ToString("00") + "s";
            }

            if (dbKBytesTotal > 0)
            {
                strKBytesReceivedOverKBytesTotal = dbKBytesReceived.ToString() + "KB/" + dbKBytesTotal.ToString() + "KB";
            }

            long lPercentCompleted = 0;
            if (lBytesTotal > 0)
            {
                lPercentCompleted = (lBytesReceived * 100) / lBytesTotal;
            }
            intPercentCompleted = (int)lPercentCompleted;
            strProgress = lPercentCompleted + "%";

            // Tracks free space locally in fractional KB so the next disk check needs no new
            // query.
            flCurrentDiskSpace -= (intBytesReceived/1024f);

            strStatusMessage = "Downloading";
            tsStatus = TRANSFER_STATUS.DOWNLOADING;

            // Completion needs an exact match with the offered size; closing the connection is
            // what lets Closed raise OnTransferComplete.
            if (lBytesReceived == lBytesTotal)
            {
                strStatusMessage = "Completed";
                tsStatus = TRANSFER_STATUS.COMPLETED;
                dtDoneDT = DateTime.Now;
                CloseConnection();
                StopTimers();
            }
            ChangeStatus();
		}
		#endregion

		#region Close Connection
        /// <summary>
        /// Returns true only when it actually closed a connected socket; callers use false to close
        /// the file and raise the status themselves.
        /// </summary>
        private bool CloseConnection()
        {
            StopTimers();

            if (sckFileTransfer != null && sckFileTransfer.Connected)
            {
                sckFileTransfer.Close();
                return true;
            }

            return false;
        }
		#endregion

		#region Socket Closed
		/// <summary>
		/// Runs when the socket closes and decides from the status how the transfer ends or
		/// retries.
		/// </summary>
		private void Closed(object sender, EventArgs e)
		{
            strStatusMessage = "";

			switch (tsStatus)
			{
				// The status stays DOWNLOADING, so when the monitor fires after ReconnectInterval
				// its DOWNLOADING case requests the file again.
				case TRANSFER_STATUS.DOWNLOADING:
					strStatusMessage = "Connection Lost";
                    ChangeStatus();
					tmrMonitor.AutoReset = false;
					tmrMonitor.Interval = intReconnectInterval;
					tmrMonitor.Start();
					break;
				// Only this case sets bCompleted; it raises OnTransferComplete but no status
				// change, since DataArrival raised the COMPLETED status already.
				case TRANSFER_STATUS.COMPLETED:
					StopTimers();
					strStatusMessage = "Completed";
                    bCompleted = true;
                    fsFileTransfer.Close(); //The whole file is on disk before anyone hears it is complete
                    if (OnTransferComplete != null)
                    {
                        OnTransferComplete(this, new DCCFileTransferCompleteEventArgs(strFileName, strNick, strTitle, intTimesResumed, strSpeed, strDefaultDirectory, dtStartDT, dtDoneDT, intTransferID, strSize, strNetwork, strTrigger, stServerType, lBytesTotal));
                    }
					break;
				case TRANSFER_STATUS.CANCELED:
					StopTimers();
					strStatusMessage = "Canceled";
                    ChangeStatus();
					break;
				case TRANSFER_STATUS.PAUSED:
					StopTimers();
					strStatusMessage = "Paused";
                    ChangeStatus();
					break;
				case TRANSFER_STATUS.INSUFFICIENT_DISK_SPACE:
					StopTimers();
					strStatusMessage = "Insufficient Disk Space";
                    ChangeStatus();
					break;
				// Waits ReconnectInterval, then the monitor turns this into a timeout with a 60
				// second countdown to the next request.
				case TRANSFER_STATUS.CONNECTION_FAILURE:
					strStatusMessage = "Connection Failure";
                    ChangeStatus();
					tmrMonitor.AutoReset = false;
					tmrMonitor.Interval = intReconnectInterval;
					tmrMonitor.Start();
					break;
				default:
					ChangeStatus();
					break;
			}

            // Closed on every path; the COMPLETED case closed it already, and a second Close on a
            // FileStream does nothing.
            if (fsFileTransfer != null)
            {
                fsFileTransfer.Close();
            }
        }
		#endregion

		#region Check Directory Exists
        /// <summary>
        /// Returns false only when the folder is missing and bCreate is false; with bCreate true a
        /// missing folder is created and true returned.
        /// </summary>
        public bool CheckDirectoryExists(string strDir, bool bCreate)
        {
            if (!Directory.Exists(strDir))
            {
                if (bCreate)
                {
                    Directory.CreateDirectory(strDir);
                    return true;
                }
                return false;
            }
            return true;
        }
		#endregion

		#region Can Resume
		/// <summary>
		/// True only for a resumable transfer whose file exists and is shorter than the total: 400
		/// of 1000 bytes gives true, 1000 of 1000 gives false.
		/// </summary>
		public bool CanResume()
		{
            if (File.Exists(strFileAndDirectoryName) && bIsResumable)
            {
                FileInfo fiFileInfo = new FileInfo(strFileAndDirectoryName);
                if (fiFileInfo.Length < lBytesTotal)
                {
                    return true;
                }
                return false;
            }
            return false;
		}
		#endregion

		#region Get Resume Message
		/// <summary>
		/// Builds the IRC command asking the sender to continue from the current file length, or an
		/// empty string when no file exists.
		/// </summary>
		public string GetResumeMessage()
		{
            string strResumeMessage = "";

            if (File.Exists(strFileAndDirectoryName))
            {
                FileInfo fiFileInfo = new FileInfo(strFileAndDirectoryName);
                long lResumePosition = fiFileInfo.Length;

                // CTCP form wrapped in 0x01 bytes: nick "srv", file "a.bin", port 5000 and 1024
                // bytes on disk give "PRIVMSG srv :\x01DCC RESUME a.bin 5000 1024\x01\r\n".
                strResumeMessage = "PRIVMSG " + strNick + " :" + (char)0x0001 + "DCC RESUME " + strFileName + " " + intPort.ToString() + " " + lResumePosition.ToString() + (char)0x0001 + "\r\n";
            }

            return strResumeMessage;
		}
		#endregion

		#region Cancel Transfer
        public void CancelTransfer()
        {
            if (bCompleted)
            {
                return;
            }

            // Checked before the status changes, so the remote queue entry is removed only while
            // the transfer is still remotely queued.
            if (tsStatus == TRANSFER_STATUS.REMOTELY_QUEUED && RemoveTransferFromRemoteQueue != null)
            {
                RemoveTransferFromRemoteQueue(this, new EventArgs());
            }

            strStatusMessage = "Cancelled";
            // Set before closing so Closed, if it follows, takes its CANCELED branch.
            tsStatus = TRANSFER_STATUS.CANCELED;

            // With no open connection no Closed handler runs, so the file and the status event are
            // handled here.
            if (!CloseConnection())
            {
                if (fsFileTransfer != null)
                {
                    fsFileTransfer.Close();
                }
                ChangeStatus();
            }
        }
		#endregion

		#region Pause Transfer
        /// <summary>
        /// Marks the transfer PAUSED before closing so Closed or a late Connected or DataArrival
        /// sees it and stops.
        /// </summary>
        public void PauseTransfer()
        {
            if (bCompleted)
            {
                return;
            }

            tsStatus = TRANSFER_STATUS.PAUSED;

            if (!CloseConnection())
            {
                if (fsFileTransfer != null)
                {
                    fsFileTransfer.Close();
                }
                strStatusMessage = "Paused";
                ChangeStatus();
            }
        }
        #endregion

		#region Timer Monitor Elapsed
        /// <summary>
        /// Handles the one-shot watchdog: with retries used up it gives up with TIMEDOUT; otherwise
        /// it requests again or starts a 60 second countdown, depending on the status.
        /// </summary>
        private void tmrMonitor_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (bCompleted)
            {
                tmrMonitor.Stop();
                return;
            }

            // Ten re-requests in a row with no data between them lead here, since only DataArrival
            // refills the budget.
            if (intTotalRetries == 0)
            {
                if (OnRetryTimedOut != null)
                {
                    OnRetryTimedOut(this, new EventArgs());
                }
                
                strStatusMessage = "Timedout";
                tsStatus = TRANSFER_STATUS.TIMEDOUT;
                ChangeStatus();
                return;
            }

            // Statuses not listed here, such as CONNECTED or PAUSED, leave the transfer untouched.
            switch (tsStatus)
            {
                case TRANSFER_STATUS.DOWNLOADING: //The connection was lost while downloading: request the rest
                    intTotalRetries--;
                    RequestFile();
                    return;
                // Handled like a connect timeout; the countdown then ends in RequestFile, not a
                // direct reconnect.
                case TRANSFER_STATUS.CONNECTION_FAILURE:
                    strStatusMessage = "Connecting Timeout";
                    tsStatus = TRANSFER_STATUS.TIMEDOUT;
                    ChangeStatus();
                    // The countdown ticks once a second and runs until tmrCountDown_Elapsed stops
                    // it.
                    intCountDown = 60; //60 seconds
                    tmrCountDown.AutoReset = true;
                    tmrCountDown.Interval = 1000;
                    tmrCountDown.Start();
                    return;
                // A request with no reply within RequestInterval gets one more try after the
                // countdown.
                case TRANSFER_STATUS.REQUESTING:
                    if (OnRequestTimedOut != null)
                    {
                        OnRequestTimedOut(this, new EventArgs());
                    }

                    strStatusMessage = "Request Timeout";
                    tsStatus = TRANSFER_STATUS.TIMEDOUT;
                    ChangeStatus();
                    intCountDown = 60; //60 seconds 
                    tmrCountDown.AutoReset = true;
                    tmrCountDown.Interval = 1000;
                    tmrCountDown.Start();
                    return;
                case TRANSFER_STATUS.CONNECTING:
                    strStatusMessage = "Connecting Timeout";
                    tsStatus = TRANSFER_STATUS.TIMEDOUT;
                    ChangeStatus();
                    intCountDown = 60; //60 seconds 
                    tmrCountDown.AutoReset = true;
                    tmrCountDown.Interval = 1000;
                    tmrCountDown.Start();
                    return;
            }
        }
		#endregion

		#region Timer Count Down Elapsed
        /// <summary>
        /// Picks its branch by the start of strStatusMessage, so the monitor's "Request Timeout"
        /// and "Connecting Timeout" texts must keep those exact prefixes.
        /// </summary>
        private void tmrCountDown_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (bCompleted)
            {
                tmrCountDown.Stop();
                return;
            }

            if (strStatusMessage.StartsWith("Request Timeout"))
            {
                // Starting from 60, the ticks show (60) down to (1), and the 61st tick, about 61
                // seconds in, spends a retry and requests again.
                if (intCountDown == 0)
                {
                    intTotalRetries--;
                    tmrCountDown.Stop(); //Stops it from keeping this state running
                    RequestFile();
                    return; //Stop - Not leave a counter behind
                }

                strStatusMessage = "Request Timeout (" + intCountDown + ")";
                tsStatus = TRANSFER_STATUS.TIMEDOUT;
                ChangeStatus();
                intCountDown--;
                return;
            }

            // Same countdown for connect timeouts; it also ends in a fresh request, not a
            // reconnect.
            if (strStatusMessage.StartsWith("Connecting Timeout"))
            {
                if (intCountDown == 0)
                {
                    intTotalRetries--;
                    tmrCountDown.Stop();
                    RequestFile();
                    return; //Stop - Not leave a counter behind
                }

                strStatusMessage = "Connecting Timeout (" + intCountDown + ")";
                tsStatus = TRANSFER_STATUS.TIMEDOUT;
                ChangeStatus();
                intCountDown--;
            }
        }
		#endregion
	}

}
