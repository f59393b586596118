using System;
using System.IO;
using SocketDotNet;
using System.Timers;
using System.Windows.Forms;
using IrcCodeHandler;
using System.Collections;
using System.Runtime.CompilerServices;

namespace FserveHandler
{
    /// <summary>
    /// FServeBrowser - .NET component to parse fserve data and provide navigating mechanisms of FSERVE
    /// </summary>
    public class FServeBrowser
    {
        private SocketDotNet.ClientSocket sckFServe;

        private string strNick, strNetwork, strIp;
        private int intPort;   
        private string strStartDirectory;
        private string[] strListing;
        private bool started, finished;
        private string strCurrentDirectory;
        private string strPreviousDirectory;
        private string strListingText;
        private string strSelectedDirectory;
        private bool bIsIdle;
        private string strTrigger;
        private System.Timers.Timer tmrIdleMonitor;
        private ArrayList arrRecentDirectories;

        public struct FServeFolder
        {
            public string strFolderName;
        }

        public struct FServeFile
        {
            public string strFileName;
            public string strFileExtension;
            public string strFileSize;
        }

        private FServeFolder[] fsFolders;
        private FServeFile[] fsFiles;

        private ArrayList arrGetRequestedFiles;

        public enum CURRENT_STATUS
        {
            CONNCTING = 1,
            CLOSED = 2,
            IDLE = 3,
            RECONNECTING = 4,
            LISTING = 5,
            LISTINGCOMPLETE = 6,
            CONNECTED = 7,
            ERROR = 8,
        }

        public enum FServeReconnectionType
        {
            FOLDER = 0,
            FILES = 1,
            FILE = 2,
        }

        public delegate void FServeBrowserDataRecievedHandler(object sender, FServeBrowserDataRecievedEventArgs e);
        public delegate void FServeBrowserDirectoryHandler(object sender, FServeBrowserDirectoryEventArgs e);
        public delegate void FServeBrowserReconnectHandler(object sender, FServeBrowserReconnectEventArgs e);
        public delegate void FServeBrowserStatusHandler(object sender, FServeBrowserStatusEventArgs e);
        public delegate void FServeRemptelyQueuedHandler(object sender, FServeRemotelyQueuedEventArgs e);

        public class FServeRemotelyQueuedEventArgs
        {
            /// <summary>
            /// the identifying Nickname of the FSERVE for which the data arrived
            /// </summary>
            private string strNick;            
            private string strFile;
            private int intSlot;

            public string Nick
            {
                get
                {
                    return this.strNick;
                }
            }

            public string File
            {
                get
                {
                    return this.strFile;
                }
            }

            public int Slot
            {
                get
                {
                    return this.intSlot;
                }
            }

            public FServeRemotelyQueuedEventArgs(string nick, string file, int slot)
            {
                this.strNick = nick;
                this.strFile = file;
                this.intSlot = slot;
            }
        }

        public class FServeBrowserStatusEventArgs
        {
            /// <summary>
            /// the identifying Nickname of the FSERVE for which the data arrived
            /// </summary>
            private string strNick;
            private string strMessage;
            private CURRENT_STATUS csStatus;

            public string Nick
            {
                get
                {
                    return this.strNick;
                }
            }

            public string Message
            {
                get
                {
                    return this.strMessage;
                }
            }

            public CURRENT_STATUS Status
            {
                get
                {
                    return this.csStatus;
                }
            }
            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="nick">identifying Nickname of the FSERVE that the browser object is handling</param>
            /// <param name="status">current status of the FSERVE session</param>
            /// <param name="message">This message is a response or error string from the FSERVE</param>
            public FServeBrowserStatusEventArgs(string nick, CURRENT_STATUS status, string message)
            {
                this.strNick = nick;
                this.strMessage = message;
                this.csStatus = status;
            }
        }

        public class FServeBrowserReconnectEventArgs
        {
            private FServeReconnectionType rType;
            private string strTriggerMessage;

            public string TriggerMessage
            {
                get
                {
                    return this.strTriggerMessage;
                }
            }

            public FServeReconnectionType Type
            {
                get
                {
                    return this.rType;
                }
            }

            public FServeBrowserReconnectEventArgs(string triggermessage, FServeReconnectionType type)
            {
                this.rType = type;
                this.strTriggerMessage = triggermessage;
            }
        }

        public class FServeBrowserDirectoryEventArgs
        {
            private FServeFolder[] fsFolders;
            private FServeFile[] fsFiles;
            private string strNick, strDirectory;

            public string Nick
            {
                get
                {
                    return this.strNick;
                }
            }

            public string Directory
            {
                get
                {
                    return this.strDirectory;
                }
            }

            public FServeFolder[] Folders
            {
                get
                {
                    return this.fsFolders;
                }
            }

            public FServeFile[] Files
            {
                get
                {
                    return this.fsFiles;
                }
            }

            public FServeBrowserDirectoryEventArgs(FServeFolder[] folders, FServeFile[] files, string nick, string dir)
            {
                this.fsFolders = folders;
                this.fsFiles = files;
                this.strNick = nick;
                this.strDirectory = dir;
            }
        }

        /// <summary>
        /// event arguments for the DataRecieve event
        /// </summary>
        public class FServeBrowserDataRecievedEventArgs
        {
            /// <summary>
            /// The Text that the FSERVE has sent
            /// </summary>
            private string strText;
            /// <summary>
            /// the identifying Nickname of the FSERVE for which the data arrived
            /// </summary>
            private string strNick;

            public string Text
            {
                get
                {
                    return this.strText;
                }
            }

            public string Nick
            {
                get
                {
                    return this.strNick;
                }
            }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="text">Text the FSERVE has sent</param>
            /// <param name="nick">the identifying Nickname of the FSERVE that the browser object is handling</param>
            public FServeBrowserDataRecievedEventArgs(string text, string nick)
            {
                this.strText = text;
                this.strNick = nick;
            }
        }

        public string Nick
        {
            get
            {
                return this.strNick;
            }
        }

        public string Network
        {
            get
            {
                return this.strNetwork;
            }
        }

        public string CurrentDirectory
        {
            get
            {
                return this.strCurrentDirectory;
            }
        }

        public bool Online
        {
            get
            {
                return this.sckFServe.Connected;
            }
        }

        public FServeFolder[] Folders
        {
            get
            {
                return this.fsFolders;
            }
        }

        public FServeFile[] Files
        {
            get
            {
                return this.fsFiles;
            }
        }

        public bool IsIdle
        {
            get
            {
                return this.bIsIdle;
            }
            set
            {
                this.bIsIdle = value;
            }
        }

        public string Trigger
        {
            get
            {
                return this.strTrigger;
            }
            set
            {
                this.strTrigger = value;
            }
        }

        /// <summary>
        /// Whether the fserve is connected to the host
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.sckFServe.Connected;
            }
        }

        /// <summary>
        /// event handler for the OnConnect event
        /// </summary>
        private EventHandler connectHandler;
        /// <summary>
        /// event handler for the OnClose event
        /// </summary>
        private EventHandler closeHandler;
        /// <summary>
        /// event handler for the OnDataRecieve event
        /// </summary>
        private FServeBrowserDataRecievedHandler dataRecieveHandler;
        /// <summary>
        /// event handler for the OnDirectoryListingComplete event
        /// </summary>
        private FServeBrowserDirectoryHandler directoryListingCompleteHandler;
        /// <summary>
        /// event handler for the OnReconnectionRequest event
        /// </summary>
        private FServeBrowserReconnectHandler reconnectionRequestHandler;
        /// <summary>
        /// event handler for the OnStatusChanged event
        /// </summary>
        private FServeBrowserStatusHandler statusChangedHandler;
        /// <summary>
        /// event handler for the OnRemotelyQueued event
        /// </summary>
        private FServeRemptelyQueuedHandler remotelyQueuedHandler;

        /// <summary>
        /// event raised when the FServeBrowser object has connected to the FSERVE successfully
        /// </summary>
        public event EventHandler OnConnect
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { connectHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { connectHandler -= value; }
        }
        /// <summary>
        /// event raised when the session has closed, either by user request, connection closed, or error
        /// </summary>
        public event EventHandler OnClose
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { closeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { closeHandler -= value; }
        }
        /// <summary>
        /// event raised when FServeBrowser has recieved data
        /// </summary>
        public event FServeBrowserDataRecievedHandler OnDataRecieve
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { dataRecieveHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { dataRecieveHandler -= value; }
        }
        /// <summary>
        /// event raised when FServeBrowser has enumerated the directory requested and parsed it into folder and file arrays
        /// </summary>
        public event FServeBrowserDirectoryHandler OnDirectoryListingComplete
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { directoryListingCompleteHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { directoryListingCompleteHandler -= value; }
        }
        /// <summary>
        /// event raised when a request for either information, or a file not attainable from the current session
        /// </summary>
        public event FServeBrowserReconnectHandler OnReconnectionRequest
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { reconnectionRequestHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { reconnectionRequestHandler -= value; }
        }
        /// <summary>
        /// event raised when the status of the session has changed
        /// </summary>
        public event FServeBrowserStatusHandler OnStatusChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { statusChangedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { statusChangedHandler -= value; }
        }
        /// <summary>
        /// event raised when a file send request has been queued by the server
        /// </summary>
        public event FServeRemptelyQueuedHandler OnRemotelyQueued
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { remotelyQueuedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { remotelyQueuedHandler -= value; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="ip">IP address of the FSERVE</param>
        /// <param name="port">Port of the FSERVE</param>
        /// <param name="nick">Nickname of the FSERVE to identify on this machine, does not need to match the particular nick of the FSERVE itself</param>
        /// <param name="network">Network the FSERVE is connected to</param>
        public FServeBrowser(string ip, int port, string nick, string network)
        {
            this.bIsIdle = false;
            this.sckFServe = new SocketDotNet.ClientSocket();
            this.strListing = new string[] { };
            started = false; finished = false;
            this.strPreviousDirectory = "";
            this.strListingText = "";
            this.strSelectedDirectory = @"\";
            this.arrRecentDirectories = new ArrayList();
            this.arrGetRequestedFiles = new ArrayList();

            this.tmrIdleMonitor = new System.Timers.Timer();
            this.tmrIdleMonitor.AutoReset = true;
            this.tmrIdleMonitor.Interval = 1000;
            this.tmrIdleMonitor.Elapsed += new ElapsedEventHandler(tmrIdleMonitor_Elapsed);
            
            this.strNick = nick; this.strNetwork = network; this.strIp = ip; this.intPort = port;
            this.sckFServe.Closed += new EventHandler(sckFServe_Closed);
            this.sckFServe.ConnectSuccess +=new EventHandler (sckFServe_Connected);
            this.sckFServe.DataArrival +=new EventHandler (sckFServe_DataArrival);
            this.sckFServe.ErrorOccuring += new SocketDotNet.ClientSocket.ErrorEventHandler(sckFServe_ErrorOccuring);
        }

        /// <summary>
        /// Closes the FSERVE session
        /// </summary>
        public void Close()
        {
            this.SendText("quit");
        }

        /// <summary>
        /// Connects to FSERVE, or reconnects to it if the object has already connected previously
        /// </summary>
        public void Connect()
        {
            try
            {
                if (this.strStartDirectory != null)
                {
                    if (this.statusChangedHandler != null)
                    {
                        this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.RECONNECTING, "Reconnecting..."));
                    }
                }
                else
                {
                    if (this.statusChangedHandler != null)
                    {
                        this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.CONNCTING, "Connecting..."));
                    }
                }
                this.sckFServe.Connect(this.strIp, this.intPort);
                
            }
            catch
            {
                if (this.statusChangedHandler != null)
                {
                    this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.ERROR, "There was an error trying to connect."));
                }
            }
            finally
            {
                // The connect completes later: the new session's first directory line leads on to
                // strStartDirectory (sckFServe_DataArrival).
                this.strPreviousDirectory = "";
            }
        }

        /// <summary>
        /// Connects to the FSERVE at the address of its new DCC CHAT offer, as Connect does, and
        /// goes back to the folder shown when nothing else was asked for
        /// </summary>
        public void Connect(string ip, int port)
        {
            this.strIp = ip; this.intPort = port;
            if (this.strStartDirectory == null)
                this.strStartDirectory = this.strCurrentDirectory;
            this.Connect();
        }

        /// <summary>
        /// Sends text to the FSERVE
        /// </summary>
        /// <param name="strText"></param>
        public void SendText(string strText)
        {
            this.sckFServe.SendText(strText + "\r\n");
        }

        private void tmrIdleMonitor_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.bIsIdle)
            {
                if (this.statusChangedHandler != null)
                {
                    this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.IDLE, "Session Idle"));
                }
            }
        }

        private void sckFServe_Connected(object sender, EventArgs e)
        {
            if (this.connectHandler != null)
            {
                this.connectHandler(this, new EventArgs());
            }
            if (this.statusChangedHandler != null)
            {
                this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.CONNECTED, "Session Connected"));
            } 
            this.tmrIdleMonitor.Start();
        }

        /// <summary>
        /// Fires when fserve has sent data, this is the only function needed to determine what the FSERVE is giving us
        /// </summary>
        private void sckFServe_DataArrival(object sender, EventArgs e)
        {
            this.bIsIdle = false;
            string strTempData = "";
            IrcCodeHandler.StripCodes Scode;

            try
            {
                strTempData = this.sckFServe.GetArrivedText(false);

                Scode = new StripCodes(strTempData);

                string strArrived = Scode.Text;
                string[] strLines = strArrived.Split('\n');

                foreach (string strLine in strLines)
                {
                    if (strLine.ToUpper().IndexOf("INVALID FOLDER") != -1 )
                    {
                        if (this.statusChangedHandler != null)
                        {
                            this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.ERROR, "An error occured in FServe - Invalid Folder."));
                        }
                    }

                    if (strLine.ToUpper().StartsWith("THE FILE HAS BEEN QUEUED IN SLOT"))
                    {
                        // The slot is the number right after the phrase and its space; text
                        // after the number, such as a period or a trailing '\r', is left out.
                        int slot = this.ReadSlot(strLine, "THE FILE HAS BEEN QUEUED IN SLOT ");
                        if (slot != -1)
                        {
                            if (this.remotelyQueuedHandler != null)
                            {
                                this.remotelyQueuedHandler(this, new FServeRemotelyQueuedEventArgs(this.strNick, "", slot));
                            }
                        }
                    }
                    else if (strLine.ToUpper().IndexOf(" IN SLOT") != -1)
                    {
                        // Only " in slot " followed by a number names a queue slot; other lines
                        // with the phrase ("served in slot order", "in slots") are passed over.
                        int slot = this.ReadSlot(strLine, " IN SLOT ");
                        if (slot != -1)
                        {
                            if (this.remotelyQueuedHandler != null)
                            {
                                this.remotelyQueuedHandler(this, new FServeRemotelyQueuedEventArgs(this.strNick, "", slot));
                            }
                        }
                    }
                    if (strLine.ToUpper().StartsWith("QUEUING"))
                    {
                        // The value 8 is the length of "QUEUING ". The filename runs from there up
                        // to the first ". " in the line; without that separator it stays empty.
                        int sIndex = strLine.ToUpper().IndexOf("QUEUING ") + 8;
                        int eIndex = strLine.IndexOf(". ");
                        int difference = eIndex - sIndex;
                        string filename = "";
                        if (difference >= 0)
                        {
                            filename = strLine.Substring(sIndex, difference);
                        }
                        // The slot number is the one right after "queue slot #".
                        int slot = this.ReadSlot(strLine, "QUEUE SLOT #");
                        if (slot != -1)
                        {
                            if (this.remotelyQueuedHandler != null)
                            {
                                this.remotelyQueuedHandler(this, new FServeRemotelyQueuedEventArgs(this.strNick, filename, slot));
                            }
                        }
                    }

                    // Bracketed lines are control lines from the server. They can be a "more"
                    // prompt, the "\*.*" header that opens a listing, or the "[\path]" line that
                    // reports the current directory.
                    if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                    {
                        if (strLine.IndexOf("['C' for more") != -1)
                        {
                            // The server pages long listings, and "c" is sent back, as its prompt
                            // asks, to fetch the next page.
                            this.sckFServe.SendText("c\r\n");
                        }
                        else if (strLine.IndexOf(@"\*.*") != -1)
                        {
                            // Text is collected into strListingText from here until a line containing
                            // "End of" appears. The two flags together mark one listing in
                            // progress.
                            this.started = true;
                            this.strListingText = "";
                            if (this.statusChangedHandler != null)
                            {
                                this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.LISTING, "Listing..."));
                            }
                        }
                        else
                        {
                            // IndexOf returns -1 when "[\" is missing, and the +1 then makes index
                            // 0. In that case the leading '[' is kept in the directory name.
                            int index = strLine.IndexOf(@"[\") + 1;
                            int index2 = strLine.LastIndexOf(@"]");
                            int difference = index2 - index;

                            // The directory is stored upper-cased. All later comparisons against
                            // it either upper-case both sides or rely on this.
                            this.strCurrentDirectory = strLine.Substring(index, difference).ToUpper();

                            // A reconnected session starts where the server puts it: from there
                            // the browser goes on to the folder it was asked for while offline.
                            if (this.strStartDirectory != null)
                            {
                                string strGoTo = this.strStartDirectory;
                                this.strStartDirectory = null;
                                this.GoToDirectory(strGoTo);
                            }

                            // Queued downloads and listing requests are acted on only once the
                            // server confirms it has arrived in the directory that was asked for.
                            if (this.strSelectedDirectory.ToUpper() == this.strCurrentDirectory.ToUpper())
                            {
                                // These are files that GetFile queued while offline. They are sent
                                // now that the reconnect has reached the target folder, and the
                                // list is then cleared so each file is requested only once.
                                foreach (string fn in this.arrGetRequestedFiles)
                                {
                                    this.sckFServe.SendText("get " + fn + "\r\n");
                                }
                                this.arrGetRequestedFiles.Clear();

                                // The listing is skipped if the server reports the same directory
                                // again, so repeated prompts do not cause another "dir" or another
                                // cached refresh.
                                if (this.strPreviousDirectory.ToUpper() != this.strCurrentDirectory.ToUpper())
                                {
                                    // A cached listing is replayed without any traffic to the
                                    // server. Otherwise "dir" is requested, and the reply is
                                    // parsed when its "End of" line arrives.
                                    if (this.CheckIfDirectoryIsStored(this.strSelectedDirectory))
                                    {
                                        string list = this.GetDirectoriesFromArray(this.strSelectedDirectory);
                                        this.ProcessList(list);
                                        if (this.statusChangedHandler != null)
                                        {
                                            this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.LISTINGCOMPLETE, "Listing complete."));
                                        }
                                        if (this.directoryListingCompleteHandler != null)
                                        {
                                            this.directoryListingCompleteHandler(this, new FServeBrowserDirectoryEventArgs(this.fsFolders, this.fsFiles, this.strNick, this.strCurrentDirectory));
                                        }
                                    }
                                    else
                                    {
                                        this.sckFServe.SendText("dir\r\n");
                                    }
                                    this.strPreviousDirectory = this.strCurrentDirectory;
                                }
                            }
                        }
                    }
                    // The whole arrived chunk is appended, not just this line, so the footer is
                    // still included in the text that gets parsed. An "End of" line outside a
                    // listing ends nothing.
                    if (this.started && strLine.IndexOf("End of") != -1)
                    {
                        this.strListingText += strArrived;
                        this.finished = true;
                    }
                }

                // This check runs once per chunk, after every line has been scanned. A chunk that
                // holds both the header and "End of" is therefore appended once and then processed
                // straight away.
                if (this.started && !this.finished)
                {
                    this.strListingText += strArrived;
                }
                else if (this.started && this.finished)
                {
                    this.started = false;
                    this.finished = false;
                    // Parsing happens before caching. Every finished listing is appended to the
                    // cache, even if an equal one is already there.
                    this.ProcessList(this.strListingText);
                    this.SaveDirectoriesToArray(this.strListingText);
                    if (this.statusChangedHandler != null)
                    {
                        this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.LISTINGCOMPLETE, "Listing complete."));
                    }
                    if (this.directoryListingCompleteHandler != null)
                    {
                        this.directoryListingCompleteHandler(this, new FServeBrowserDirectoryEventArgs(this.fsFolders, this.fsFiles, this.strNick, this.strCurrentDirectory));
                    }
                }
                // The raw text, with codes stripped, is always passed on, including when the chunk
                // contained control lines.
                if (this.dataRecieveHandler != null)
                {
                    this.dataRecieveHandler(this, new FServeBrowserDataRecievedEventArgs(Scode.Text, this.strNick));
                }
            }
            catch (Exception ex)
            {
                StreamWriter SW;
                if (!File.Exists(@"Logs\FServe.log"))
                {
                    if (!Directory.Exists("Logs"))
                    {
                        DirectoryInfo d = new DirectoryInfo(".");
                        d.CreateSubdirectory("Logs");
                    }
                    SW = File.CreateText(@"Logs\FServe.log");
                }
                else
                {
                    SW = File.AppendText(@"Logs\FServe.log");
                }
                SW.WriteLine("[" + DateTime.Now.ToShortTimeString() + "] " + ex.Source + "\n" + ex.StackTrace + "\n" + ex.Message + "\nAn error has occured in the FServe");
                SW.Close();
            }

            // The session is marked idle after each chunk. The next arrival clears the flag, and
            // the one-second timer reports IDLE for as long as the flag stays set.
            bIsIdle = true;
        }

        /// <summary>
        /// The slot number whose digits follow strMarker (upper case) in the line, or -1 when the
        /// marker is missing or no digit follows it
        /// </summary>
        private int ReadSlot(string strLine, string strMarker)
        {
            int sIndex = strLine.ToUpper().IndexOf(strMarker);
            if (sIndex == -1)
            {
                return -1;
            }
            sIndex += strMarker.Length;
            int eIndex = sIndex;
            while (eIndex < strLine.Length && Char.IsDigit(strLine[eIndex]))
            {
                eIndex++;
            }
            if (eIndex == sIndex)
            {
                return -1;
            }
            return int.Parse(strLine.Substring(sIndex, eIndex - sIndex));
        }

        private void SaveDirectoriesToArray(string strDirectories)
        {
            this.arrRecentDirectories.Add(strDirectories);
        }

        /// <summary>
        /// This tests whether any cached listing contains the "[dir\*.*]" header. The root "\"
        /// becomes an empty name, so it matches "[\*.*]". Cached text is upper-cased for the
        /// comparison but the request string is not, so a mixed-case strDirectory never matches.
        /// </summary>
        private bool CheckIfDirectoryIsStored(string strDirectory)
        {
            bool bReturnValue = false;
            if (strDirectory == @"\")
            {
                strDirectory = strDirectory.Remove(0, 1);
            }
            string requestString = @"[" + strDirectory + @"\*.*]";
            foreach (string s in this.arrRecentDirectories)
            {
                if (s.ToUpper().IndexOf(requestString) != -1)
                {
                    bReturnValue = true;
                }
            }
            return bReturnValue;
        }

        /// <summary>
        /// If several cached listings match, the last one added is returned. An empty string is
        /// returned when none match.
        /// </summary>
        private string GetDirectoriesFromArray(string strDirectory)
        {
            if (strDirectory == @"\")
            {
                strDirectory = strDirectory.Remove(0, 1);
            }
            string requestString = @"[" + strDirectory + @"\*.*]";
            string strReturnValue = "";
            foreach (string s in this.arrRecentDirectories)
            {
                if (s.ToUpper().IndexOf(requestString) != -1)
                {
                    strReturnValue = s;
                }
            }
            return strReturnValue;
        }

        /// <summary>
        /// This parses the entries that lie between the "DIR\*.*]" header and the next "END OF".
        /// The search uses upper case, but the cut is taken from the original text so names keep
        /// their case.
        /// </summary>
        private void ProcessList(string list)
        {
            string strUpperList = list.ToUpper();
            string relevantDirectory = this.strCurrentDirectory;
            if (relevantDirectory.StartsWith(@"\"))
            {
                relevantDirectory = relevantDirectory.Remove(0, 1);
            }
            string opening = relevantDirectory + @"\*.*" + "]";

            // The +1 skips the newline after the header. Since opening.Length + 1 is always added,
            // startIndex is never -1 even when the header is missing.
            int startIndex = strUpperList.IndexOf(opening) + opening.Length + 1;
            if (startIndex != -1)
            {
                // If "END OF" is not found after startIndex, endIndex is -1 and Substring throws.
                int endIndex = strUpperList.IndexOf("END OF", startIndex);
                int difference = endIndex - startIndex;
                string cutList = list.Substring(startIndex, difference);
                string[] newarray = cutList.Split('\n');
                this.ProcessDirList(newarray);
            }

        }

        /// <summary>
        /// Populates the Folders[] and Files[] arrays with directories and files
        /// </summary>
        /// <param name="DirList">Array of STRINGS -- Contains the raw list of the FSERVE's command response "DIR", enumerated into arrays based on lines</param>
        private void ProcessDirList(string[] DirList)
        {
            // The first pass counts lines to drop, namely blank lines, header lines and the
            // "more" prompts of a paged listing, so the filtered array can be given its exact
            // size. Both passes must use the same test or the copy will overrun or leave nulls.
            int lineexclusioncounter = 0;
            foreach (string s in DirList)
            {
                if (s == "")
                {
                    lineexclusioncounter++;
                }
                if (s.IndexOf(@"\*.*]") != -1 || s.IndexOf("['C' for more") != -1)
                {
                    lineexclusioncounter++;
                }
            }
            
            string[] tempArray = new string[DirList.Length - lineexclusioncounter];
            int i = 0;
            
            foreach (string s in DirList)
            {
                if (s != "" && s.IndexOf(@"\*.*]") == -1 && s.IndexOf("['C' for more") == -1)
                {
                    tempArray[i] = s;
                    i++;
                }
            }

            DirList = tempArray;

            int fileCount = 0;
            int folderCount = 0;

            // A line containing a double space and ending in a size counts as a file, and any
            // other line counts as a folder. EndsWith("b") also matches " kb" and " mb", and it is
            // case-sensitive, so "KB" does not match.
            foreach (string s in DirList)
            {
                if (s.LastIndexOf("  ") != -1 || s.IndexOf("  ") != -1)
                {
                    if (s.EndsWith(" kb") || s.EndsWith(" mb") || s.EndsWith("b"))
                    {
                        fileCount++;
                    }
                    else
                    {
                        folderCount++;
                    }
                }
                else
                {
                    folderCount++;
                }
            }

            // The arrays are sized from the counts above and are replaced on every parse, so an
            // event raised earlier keeps the arrays it was given.
            this.fsFolders = new FServeFolder[folderCount];
            this.fsFiles = new FServeFile[fileCount];

            fileCount = 0;
            folderCount = 0;

            foreach (string s in DirList)
            {
                if (s.LastIndexOf("  ") != -1 || s.IndexOf("  ") != -1)
                {
                    if (s.EndsWith(" kb") || s.EndsWith(" mb") || s.EndsWith("b"))
                    {
                        string filename = ""; string filesize = ""; string fileextension = "";
                        int seperator = s.IndexOf("  ", 0);
                        int position1 = 0;

                        // This finds the last double space, so names with inner double spaces stay
                        // whole. For "a  b.txt  12 kb" the separator lands before "12 kb", giving
                        // the name "a  b.txt" and the size "12 kb".
                        while (position1 != -1)
                        {
                            position1 = s.IndexOf("  ", seperator + 1);
                            if (position1 != -1)
                            {
                                seperator = position1;
                            }
                        }

                        if (seperator != -1)
                        {
                            int sindex = 0;
                            int eindex = seperator; int difference = eindex - sindex;
                            filename = s.Substring(sindex, difference).Trim();
                            filesize = s.Substring(eindex + 2, s.Length - (eindex + 2)).Trim();

                            // The extension is whatever follows the last dot, so "x.tar.gz" gives
                            // "gz". A name with no dot leaves the extension empty.
                            sindex = filename.LastIndexOf(".");
                            if (sindex != -1)
                            {
                                sindex++;
                                eindex = filename.Length; difference = eindex - sindex;
                                fileextension = filename.Substring(sindex, difference);
                            }
                        }

                        this.fsFiles[fileCount].strFileName = filename;
                        this.fsFiles[fileCount].strFileSize = filesize.ToUpper();
                        this.fsFiles[fileCount].strFileExtension = fileextension;
                        fileCount++;
                    }
                    else
                    {
                        this.fsFolders[folderCount].strFolderName = s;
                        folderCount++;
                    }
                }
                else
                {
                    this.fsFolders[folderCount].strFolderName = s;
                    folderCount++;
                }
            }
        }

        /// <summary>
        /// GetFile can figure out on it's own if it needs to navigate the directory. This will not request a listing, the user would have to request that separately, but the directory will navigate.
        /// Provide a full directory path. The function can figure out an href from this selection.
        /// </summary>
        /// <param name="strDirectory"></param>
        public void GetFile(string strDirectory, string strFileName)
        {
            if (this.IsConnected && this.strCurrentDirectory != null)
            {
                this.strSelectedDirectory = strDirectory;
                if (this.strSelectedDirectory != this.strCurrentDirectory)
                {
                    if (strDirectory.StartsWith(@"\"))
                    {
                        strDirectory = strDirectory.Remove(0, 1);
                    }

                    // The browser first climbs to the root with one "cd .." per non-empty part of
                    // the current path, then descends one "cd" per part of the target. All the
                    // commands are sent without waiting for replies.
                    string[] brokenoldforback = this.strCurrentDirectory.Split('\\');
                    foreach (string sd in brokenoldforback)
                    {
                        if (sd != "")
                        {
                            this.sckFServe.SendText("cd ..\r\n");
                        }
                    }
                    string[] brokendir = strDirectory.Split('\\');
                    for (int n = 0; n < brokendir.Length; n++)
                    {
                        if (brokendir[n] != "")
                        {
                            this.sckFServe.SendText("cd " + brokendir[n] + "\r\n");
                        }
                    }
                    
                    this.sckFServe.SendText("get " + strFileName + "\r\n");
                }
                else
                {
                    this.sckFServe.SendText("get " + strFileName + "\r\n");
                }
            }
            else
            {
                // While offline, or before the server has reported its directory, the target
                // folder and file are stored, and an offline browser asks the host to reconnect.
                // The session's first directory line leads on to strStartDirectory, and the file
                // is fetched once the directory line confirms arrival.
                this.strStartDirectory = strDirectory;
                this.arrGetRequestedFiles.Add(strFileName);
                if (this.reconnectionRequestHandler != null && !this.IsConnected)
                {
                    this.reconnectionRequestHandler(this, new FServeBrowserReconnectEventArgs(this.strTrigger, FServeReconnectionType.FILE));
                }
            }
            
        }

        public void GoToRoot()
        {
            // strCurrentDirectory is null until the server first reports a directory, and Split on
            // null throws here. The root becomes the selected directory, so its "[\]" reply
            // brings the listing.
            this.strSelectedDirectory = @"\";
            string[] broken = this.strCurrentDirectory.Split('\\');
            foreach (string sd in broken)
            {
                if (sd != "")
                {
                    this.sckFServe.SendText("cd ..\r\n");
                }
            }
        }

        /// <summary>
        /// Goes to the directory the user selects. If the client isn't connected, it will connect. The function can figure out an href from this selection.
        /// </summary>
        /// <param name="strDirectory">Full directory location</param>
        public void GoToDirectory(string strDirectory)
        {
            if (this.IsConnected && this.strCurrentDirectory != null)
            {
                this.strSelectedDirectory = strDirectory;
                if (this.strSelectedDirectory != this.strCurrentDirectory)
                {
                    if (strDirectory.StartsWith(@"\"))
                    {
                        strDirectory = strDirectory.Remove(0, 1);
                    }
                    string[] brokenoldforback = this.strCurrentDirectory.Split('\\');
                    foreach (string sd in brokenoldforback)
                    {
                        if (sd != "")
                        {
                            this.sckFServe.SendText("cd ..\r\n");
                        }
                    }
                    string[] brokendir = strDirectory.Split('\\');
                    for (int n = 0; n < brokendir.Length; n++)
                    {
                        if (brokendir[n] != "")
                        {
                            this.sckFServe.SendText("cd " + brokendir[n] + "\r\n");
                        }
                    }
                }
            }
            else
            {
                // Connect checks strStartDirectory to pick between RECONNECTING and CONNECTING;
                // the session's first directory line then navigates to it and clears it, so a
                // session that has not reported its directory yet goes there too.
                this.strStartDirectory = strDirectory;
                if (this.reconnectionRequestHandler != null && !this.IsConnected)
                {
                    this.reconnectionRequestHandler(this, new FServeBrowserReconnectEventArgs(this.strTrigger, FServeReconnectionType.FOLDER));
                }
            }
        }

        private void sckFServe_Closed(object sender, EventArgs e)
        {
            if (this.closeHandler != null)
            {
                this.closeHandler(this, new EventArgs());
            }
            if (this.statusChangedHandler != null)
            {
                this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.CLOSED, "Session Closed"));
            }
            // Stopping the timer ends IDLE reports for a closed session. The timer restarts on the
            // next successful connect.
            this.tmrIdleMonitor.Stop();
        }

        private void sckFServe_ErrorOccuring(object sender, SocketDotNet.ClientSocket.ErrorEventArgs e)
        {
            if (this.statusChangedHandler != null)
            {
                this.statusChangedHandler(this, new FServeBrowserStatusEventArgs(this.strNick, CURRENT_STATUS.ERROR, "An error occured in FServe - " + e.Error.Message));                
            }
            
            StreamWriter SW;
            if (!File.Exists(@"Logs\FServe.log"))
            {
                if (!Directory.Exists("Logs"))
                {
                    DirectoryInfo d = new DirectoryInfo(".");
                    d.CreateSubdirectory("Logs");
                }
                SW = File.CreateText(@"Logs\FServe.log");
            }
            else
            {
                SW = File.AppendText(@"Logs\FServe.log");
            }
            // Socket errors are appended to the same log file used for parsing failures.
            SW.WriteLine("[" + DateTime.Now.ToShortTimeString() + "] " + e.Error.Source + "\n" + e.Error.StackTrace + "\n" + e.Error.Message + "\n\n\n");
            SW.Close();
        }
    }
}
