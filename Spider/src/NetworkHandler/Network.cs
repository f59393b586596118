/*
 * Manages one IRC server connection over a ClientSocket. It connects on a background thread,
 * registers with USER and NICK, rebuilds CRLF-terminated lines from socket chunks and sorts each
 * line by command or numeric. Lines it knows become channel and user bookkeeping or typed events
 * for DCC, XDCC and file-server traffic. Two timers share state with the socket handlers: a
 * one-second timer counts connected time, and a one-shot monitor timer drives reconnect attempts
 * until a retry limit is reached. The status field moves between connecting, connected, send and
 * receive modes, disconnecting and disconnected, and the close handler reads it to decide whether
 * to arm a reconnect. Auto-joins are chained: the end of the MOTD joins the first configured
 * channel, and each end-of-names reply moves on to the next.
 */
using System;
using System.IO;
using System.Timers;
using System.Text;
using System.Data;
using System.Threading;
using System.Collections;
using SocketDotNet;
using XDCCHandler;
using FserveHandler;

namespace NetworkHandler
{
	/// <summary>
	/// This class handles the connection to a server.
	/// </summary>
	public class Network
	{
		#region Delegates

		/// <summary>
		/// Handler signatures for the public events; each receives the Network as sender and an
		/// args type defined below.
		/// </summary>
		public delegate void NetworkEventHandler(object sender,NetworkEventArgs e);
		public delegate void NetworkDataArriveEventHandler(object sender,NetworkDataArriveEventArgs e);
		public delegate void NetworkXDCCAdMessageReceivedHandler(object sender,XDCCAdReceivedEventArgs e);
		public delegate void NetworkFServeAdMessageReceivedHandler(object sender,FServeAdReceivedEventArgs e);
		public delegate void NetworkErrorOccuredEventHandler(object sender,NetworkErrorEventArgs e);
		public delegate void NetworkNoticeEventHandler(object sender,NetworkNoticeEventArgs e);
		public delegate void NetworkChannelJoinEventHandler(object sender,NetworkChannelJoinEventArgs e);
		public delegate void NetworkDCCFileSendMessageEventHandler(object sender,DCCFileSendMessageEventArgs e);
		public delegate void NetworkFServeFileSendNoticeEventHandler(object sender,FServeFileSendNoticeEventArgs e);
		public delegate void NetworkXDCCFileSendNoticeEventHandler(object sender,XDCCFileSendNoticeEventArgs e);
		public delegate void NetworkXDCCRemotelyQueuedNoticeEventHandler(object sender,XDCCRemotelyQueuedNoticeEventArgs e);
		public delegate void NetworkDCCFileAcceptMessageEventHandler(object sender,DCCFileAcceptMessageEventArgs e);
		public delegate void NetworkFServeChatMessageEventHandler(object sender,FServeChatMessageEventArgs e);
		public delegate void NetworkFServeChatNoticeEventHandler(object sender,FServeChatNoticeEventArgs e);
		public delegate void NetworkXDCCConnectionCloseEventHandler(object sender,XDCCConnectionCloseEventArgs e);
		public delegate void NetworkXDCCQueueStatusEventHandler(object sender,XDCCFileQueueNoticeEventArgs e);
		public delegate void ErrorNoSuchNickEventHandler(object sender,ErrorNoSuchNickEventArgs e);
		public delegate void ReplyWhoIsIdleEventHandler(object sender,ReplyWhoIsIdleEventArgs e);
		public delegate void ReplyEndOfWhoIsEventHandler(object sender,ReplyEndOfWhoIsEventArgs e);
		public delegate void ReplyWhoIsChannelsEventHandler(object sender,ReplyWhoIsChannelsEventArgs e);
		#endregion

		#region Event Args

		/// <summary>
		/// Carries the parsed 401 reply that ProcessErrorNoSuchNick passes to NoSuchNickError
		/// subscribers; the constructor only stores it.
		/// </summary>
		public class ErrorNoSuchNickEventArgs : EventArgs
		{
			ERR_NOSUCHNICK errornosuchnick;

			public ERR_NOSUCHNICK ErrorNoSuchNick
			{
				get { return errornosuchnick; }
			}

			public ErrorNoSuchNickEventArgs(ERR_NOSUCHNICK nosuchnick)
			{
				errornosuchnick = nosuchnick;
			}
		}

		/// <summary>
		/// Wraps the parsed 317 reply for WhoIsIdleReply subscribers; like the other WHOIS args it
		/// holds the reply object and nothing else.
		/// </summary>
		public class ReplyWhoIsIdleEventArgs : EventArgs
		{
			RPL_WHOISIDLE replywhoisidle;
			
			public RPL_WHOISIDLE ReplyWhoIsIdle
			{
				get { return replywhoisidle; }
			}

			public ReplyWhoIsIdleEventArgs(RPL_WHOISIDLE whoisidle)
			{
				replywhoisidle = whoisidle;
			}
		}

		public class ReplyEndOfWhoIsEventArgs : EventArgs
		{
			RPL_ENDOFWHOIS replyendofwhois;

			public RPL_ENDOFWHOIS ReplyEndOfWhoIs
			{
				get { return replyendofwhois; }
			}

			public ReplyEndOfWhoIsEventArgs(RPL_ENDOFWHOIS endofwhois)
			{
				replyendofwhois = endofwhois;
			}
		}

		public class ReplyWhoIsChannelsEventArgs : EventArgs
		{
			RPL_WHOISCHANNELS replywhoischannels;

			public RPL_WHOISCHANNELS ReplyWhoIsChannels
			{
				get { return replywhoischannels; }
			}

			public ReplyWhoIsChannelsEventArgs(RPL_WHOISCHANNELS whoischannels)
			{
				replywhoischannels = whoischannels;
			}

		}

		/// <summary>
		/// Raised from the PRIVMSG branch when a message to a target other than our nick passes
		/// XDCCBotManager.IsXDCCBotMessage; XDCCAd is the unparsed message text.
		/// </summary>
		public class XDCCAdReceivedEventArgs : EventArgs
		{
			private string strNetwork;
			private string strNick;
			private string strAdMessage;

			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public string XDCCAd
			{
				get
				{
					return strAdMessage;
				}
			}

			public XDCCAdReceivedEventArgs(string nick,string network,string message)
			{
				strAdMessage = message;
				strNetwork = network;
				strNick = nick;
			}
		}

		/// <summary>
		/// Channel holds the PRIVMSG target, which is never our own nick, because only messages
		/// sent to other targets are checked for file-server ads.
		/// </summary>
		public class FServeAdReceivedEventArgs : EventArgs
		{
			private string strAdMessage;
			private string strChannel;
			private string strNetwork;
			private string strNick;

			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string Channel
			{
				get
				{
					return strChannel;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public string FServeAd
			{
				get
				{
					return strAdMessage;
				}
			}

			public FServeAdReceivedEventArgs(string nick,string channel,string network,string message)
			{
				strAdMessage = message;
				strChannel = channel;
				strNetwork = network;
				strNick = nick;
			}
		}

		/// <summary>
		/// Built from a DCC CHAT request sent to us; Trigger is the last command sent to that nick
		/// through TriggerFServe, or null when none was recorded.
		/// </summary>
		public class FServeChatMessageEventArgs : EventArgs
		{
			private string strNick;
			private string strIp;
			private string strNetwork;
			private int intPort;
			private string strTrigger;

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public string Trigger
			{
				get
				{
					return strTrigger;
				}
			}


			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string IP
			{
				get
				{
					return strIp;
				}
			}

			public int Port
			{
				get
				{
					return intPort;
				}
			}

			public FServeChatMessageEventArgs(string nick,string ip,int port,string network,string trigger)
			{
				strNick = nick;
				strIp = ip;
				intPort = port;
				strNetwork = network;
				strTrigger = trigger;
			}
		}

		public class FServeChatNoticeEventArgs : EventArgs
		{
			private string strNick;
			private string strIp;
			private string strNetwork;

			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string IP
			{
				get
				{
					return strIp;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public FServeChatNoticeEventArgs(string nick,string ip,string network)
			{
				strNick = nick;
				strIp = ip;
				strNetwork = network;
			}


			
		}

		public class DCCFileAcceptMessageEventArgs : EventArgs
		{
			private string strNick;
			private string strFileName;
			private int intPort;
			private long lResumePoint;
			private string strNetwork;
			private int intTID;

			public int TID
			{
				get
				{
					return intTID;
				}
				set
				{
					intTID = value;
				}
			}

			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string FileName
			{
				get
				{
					return strFileName;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public int Port
			{
				get
				{
					return intPort;
				}
			}

			public long ResumePoint
			{
				get
				{
					return lResumePoint;
				}
			}

			public DCCFileAcceptMessageEventArgs(string nick,string fname,int port,long resumep,string network)
			{
				intTID = 0;
				strNick = nick;
				strFileName = fname;
				intPort = port;
				lResumePoint = resumep;
				strNetwork = network;
			}
		}

		/// <summary>
		/// Resumable reports true for every instance, whatever the notice said.
		/// </summary>
		public class FServeFileSendNoticeEventArgs : EventArgs
		{
			private string strNick;
			private string strIP;
			private string strFileName;
			private string strNetwork;


			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string IP
			{
				get
				{
					return strIP;
				}
			}

			public string FileName
			{
				get
				{
					return strFileName;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public bool Resumable
			{
				get
				{
					return true;
				}
			}

			public FServeFileSendNoticeEventArgs(string nick,string fname,string ip,string network)
			{
				strNick = nick;
				strIP = ip;
				strFileName = fname;
				strNetwork = network;
			}
		}

		/// <summary>
		/// Built by ProcessDCCFileSendMessage: IP is already in dotted form from DecodeIP, and
		/// FileSize is the size given in the DCC SEND line. TID starts at 0 and can be set by a
		/// subscriber.
		/// </summary>
		public class DCCFileSendMessageEventArgs : EventArgs
		{
			private string strNick;
			private string strIP;
			private string strFileName;
			private int intPort;
			private long lFileSize;
			private string strNetwork;
			private int intTID;

			public int TID
			{
				get
				{
					return intTID;
				}
				set
				{
					intTID = value;
				}
			}

			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string IP
			{
				get
				{
					return strIP;
				}
			}

			public string FileName
			{
				get
				{
					return strFileName;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public int Port
			{
				get
				{
					return intPort;
				}
			}

			public long FileSize
			{
				get
				{
					return lFileSize;
				}
			}

			public DCCFileSendMessageEventArgs(string nick,string fname,string ip,int port,long fsize,string network)
			{
				intTID = 0;
				strNick = nick;
				strIP = ip;
				strFileName = fname;
				intPort = port;
				lFileSize = fsize;
				strNetwork = network;
			}
		}

		/// <summary>
		/// Reason receives the whole closing-connection notice text.
		/// </summary>
		public class XDCCConnectionCloseEventArgs : EventArgs
		{
			private string strReason;

			public string Reason
			{
				get
				{
					return strReason;
				}
			}

			public XDCCConnectionCloseEventArgs(string reason)
			{
				strReason = reason;
			}
		}
		
		public class NetworkDataArriveEventArgs
		{
			private string strLine;
			private string strNetwork;
			private string strTo;
			private string strFrom;
			private int intPort;
			private DATARECIEVER drReciever;

			public string Line
			{
				get
				{
					return strLine;
				}
			}

			public DATARECIEVER Reciever
			{
				get
				{
					return drReciever;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public string To
			{
				get
				{
					return strTo;
				}
			}

			public string From
			{
				get
				{
					return strFrom;
				}
			}

			public int Port
			{
				get
				{
					return intPort;
				}
			}

			public NetworkDataArriveEventArgs(string network,int port,string line,DATARECIEVER reciever,string to,string from)
			{
				strNetwork = network;
				intPort = port;
				drReciever = reciever;
				strLine = line;
				strTo = to;
				strFrom = from;
			}
		}


		public class NetworkEventArgs : EventArgs
		{
			private string strNetwork;
			private string strHost;
			private int intPort;

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public string Host
			{
				get
				{
					return strHost;
				}
			}

			public int Port
			{
				get
				{
					return intPort;
				}
			}

			public NetworkEventArgs(string network,string host,int port)
			{
				strNetwork = network;
				strHost = host;
				intPort = port;
			}
		}

		public class NetworkChannelJoinEventArgs : EventArgs
		{
			private string strNick;
			private string strChannel;
			private string strNetwork;
			private int intPort;

			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public string Channel
			{
				get
				{
					return strChannel;
				}
			}

			public int Port
			{
				get
				{
					return intPort;
				}
			}

			public NetworkChannelJoinEventArgs(string network,int port,string channel,string nick)
			{
				strNick = nick;
				strChannel = channel;
				strNetwork = network;
				intPort = port;
			}
		}

		/// <summary>
		/// Error holds the exception caught from the socket connect or from Disconnect, or the one
		/// reported by the socket's ErrorOccuring event.
		/// </summary>
		public class NetworkErrorEventArgs : EventArgs
		{
			private Exception exError;
			private string strNetwork;
			private int intPort;

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public int Port
			{
				get
				{
					return intPort;
				}
			}

			public Exception Error
			{
				get
				{
					return exError;
				}
			}

			public NetworkErrorEventArgs(string network,int port,Exception ex)
			{
				strNetwork = network;
				intPort = port;
				exError = ex;
			}
		}

		/// <summary>
		/// Time is stamped with DateTime.Now when the notice is dispatched; it is not taken from
		/// the server.
		/// </summary>
		public class NetworkNoticeEventArgs : EventArgs
		{
			private string strNick;
			private string strNetwork;
			private string strMessage;
			private DateTime time;

			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public string Message
			{
				get
				{
					return strMessage;
				}
			}

			public DateTime Time
			{
				get
				{
					return time;
				}
			}

			public NetworkNoticeEventArgs(string message,string nick,string network,DateTime t)
			{
				strNetwork = network;
				strMessage = message;
				strNick = nick;
				time = t;
			}
		}

		/// <summary>
		/// Raised for bot notices that begin with "All Slots", "Queuing" or "Queued"; Message is
		/// the raw notice text.
		/// </summary>
		public class XDCCRemotelyQueuedNoticeEventArgs : EventArgs
		{
			private string strMessage;
			private string strNick;
			private string strNetwork;
			private int intTID;

			public string Message
			{
				get
				{
					return strMessage;
				}
			}

			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public int TID
			{
				get
				{
					return intTID;
				}
				set
				{
					intTID = value;
				}
			}

			public XDCCRemotelyQueuedNoticeEventArgs(string message,string nick,string network)
			{
				strMessage = message;
				strNick = nick;
				strNetwork = network;
				intTID = 0;
			}
		}

		/// <summary>
		/// Shared by three events: queue position changes, already-queued or busy replies, and
		/// too-many-transfers replies. The args hold only the raw message and sender, so
		/// subscribers can tell these cases apart only by which event fired.
		/// </summary>
		public class XDCCFileQueueNoticeEventArgs : EventArgs
		{
			private string strNick;
			private string strNetwork;
			private string strMessage;
			private int intTID;

			public int TID
			{
				get
				{
					return intTID;
				}
				set
				{
					intTID = value;
				}
			}
			
			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public string Message
			{
				get
				{
					return strMessage;
				}
			}

			public XDCCFileQueueNoticeEventArgs(string message,string nick,string network)
			{
				strNetwork = network;
				strMessage = message;
				strNick = nick;
				intTID = 0;
			}
		}

		/// <summary>
		/// Every parsed field is a string cut from a fixed word position, so Size keeps whatever
		/// unit suffix the bot wrote.
		/// </summary>
		public class XDCCFileSendNoticeEventArgs : EventArgs
		{
			private string strMessage;
			private string strPackNunmber;
			private string strSize;
			private string strNick;
			private int intTID;
			private bool bIsResumable;
			private string strNetwork;

			public int TID
			{
				get
				{
					return intTID;
				}
				set
				{
					intTID = value;
				}
			}

			public string Network
			{
				get
				{
					return strNetwork;
				}
			}

			public string Message
			{
				get
				{
					return strMessage;
				}
			}

			public bool IsResumable
			{
				get
				{
					return bIsResumable;
				}
			}
			
			public string PackNunmber
			{
				get
				{
					return strPackNunmber;
				}
			}

			public string Size
			{
				get
				{
					return strSize;
				}
			}

			public string Nick
			{
				get
				{
					return strNick;
				}
			}

			/// <summary>
			/// Parses a bot's "sending" notice by word position. For "*** Sending you pack ...",
			/// word 4 is the pack number and word 8, minus its last character, is the size. For
			/// "*** Sending you your queued pack ...", no pack number is kept and word 8 is used
			/// instead. The "** Sending" form of the same notice is read the same way. A notice
			/// matching neither prefix leaves Message, PackNunmber and Size null and IsResumable
			/// false.
			/// </summary>
			public XDCCFileSendNoticeEventArgs(string message,string nick,string network)
			{
				strNetwork = network;
				intTID = 0;
				strNick = nick;
				if(message.StartsWith("** Sending"))
					message = "*" + message;

				if(message.ToUpper().StartsWith("*** SENDING YOU PACK"))
				{
					// For the notice *** Sending you pack #5 ("a.avi"), which is 700MB. the words
					// are ***, Sending, you, pack, #5, ("a.avi"),, which, is, 700MB. so
					// PackNunmber is #5 and Size is 700MB once the trailing period is removed. A
					// notice with fewer than nine words throws here, and the caller's per-line
					// catch drops it.
					string[] msg = message.Split(' ');
					strPackNunmber = msg[4];
					strSize = msg[8].Remove(msg[8].Length - 1,1);
					strMessage = message;

					// The resume flag is set when RESUME appears anywhere in the upper-cased text,
					// not at a fixed word.
					if(message.ToUpper().IndexOf("RESUME") != -1)
					{
						bIsResumable = true;
					}
					else
					{
						bIsResumable = false;
					}
				}
				else
				{
					if(message.ToUpper().StartsWith("*** SENDING YOU YOUR QUEUED PACK"))
					{
						string[] msg = message.Split(' ');
						strPackNunmber = "";
						strSize = msg[8].Remove(msg[8].Length - 1,1);
						strMessage = message;

						if(message.ToUpper().IndexOf("RESUME") != -1)
						{
							bIsResumable = true;
						}
						else
						{
							bIsResumable = false;
						}
					}
				}

			}
		}

		#endregion

		#region Variables & Enums

		/// <summary>
		/// sckNetwork_Closed treats CONNECTED, IDLE and the three send/receive modes as a live
		/// connection and arms a reconnect only for them; DISCONNECTING also makes
		/// sckNetwork_DataArrival ignore incoming chunks.
		/// </summary>
		public enum NETWORK_STATUS {CONNECTED=0,DISCONNECTED=1,IDLE=2,RECEIVEMODE=3,SENDMODE=4,SENDANDRECEIVEMODE=5,CONNECTING=6,RECONNECTING=7,DISCONNECTING=8}
		/// <summary>
		/// A value type: reading an entry out of arrRecentTriggerMessages yields a copy, so an
		/// update takes effect only when the changed copy is stored back.
		/// </summary>
		public struct RECENT_TRIGGERS
		{
			private string strNick;
			private string strTriggerMessage;

			public string Nick{get{return strNick;}set{strNick = value;}}
			public string TriggerMessage{get{return strTriggerMessage;}set{strTriggerMessage = value;}}

			public RECENT_TRIGGERS(string nick,string message)
			{
				strNick = nick;
				strTriggerMessage = message;
			}
		}

		/// <summary>
		/// Limits how far ProceedToJoinNextChannel advances through the configured channel list. It
		/// is public and static, so a change affects every Network.
		/// </summary>
		public static int MAX_CHANNELS = 20;
		/// <summary>
		/// Number of consecutive monitor elapses allowed before NetworkReconnectTimedout is raised
		/// instead of another attempt.
		/// </summary>
		public static int MAX_RETRIES = 30;
		/// <summary>
		/// Milliseconds between reconnect attempts, taken by each new network.
		/// </summary>
		public static int RECONNECT_INTERVAL = 60000;

		private NETWORK_STATUS networkstatus = NETWORK_STATUS.IDLE;
		private ServerInfo serverinfo;
		/// <summary>
		/// Holds at most one RECENT_TRIGGERS per nick, kept unique by TriggerFServe and read by
		/// GetRecentTrigger when a DCC CHAT arrives.
		/// </summary>
		private ArrayList arrRecentTriggerMessages = new ArrayList();
		/// <summary>
		/// Counts monitor elapses since the last Connect call or successful connect.
		/// </summary>
		private int intRetryCount = 0;
		private string strNick;
		private string strRealName;
		private string strEmail;
		/// <summary>
		/// Alternate nicks tried in order after nick errors; intCurrentNickIndex points at the next
		/// one to use.
		/// </summary>
		private string[] strOtherNicks;
		private long lTotalBytesSent = 0;
		private long lTotalBytesReceived = 0;
		/// <summary>
		/// Size of the latest chunk. It is set just before BytesStatusChange is raised and zeroed
		/// right after, so it is non-zero only inside that event's handlers.
		/// </summary>
		private long lBytesSent = 0;
		private long lBytesReceived = 0;
		private int intTotalUsers = 0;
		private int intTotalChannels = 0;
		private int index;
		private string Crlf = "\r\n";
		/// <summary>
		/// Collects socket text that arrived without a trailing CRLF until a later chunk completes
		/// the line.
		/// </summary>
		private string strBuffer = "";
		private bool bLogEvents = false;
		private bool bLogErrors = false;
		/// <summary>
		/// Position in serverinfo.Channels of the channel currently being auto-joined;
		/// NetworkConnect resets it to 0.
		/// </summary>
		private int intChannelJoinIndex = 0;
		/// <summary>
		/// Copied from RECONNECT_INTERVAL at construction, so a later change to the static value
		/// reaches only networks created afterwards.
		/// </summary>
		private int intReconnectInterval = RECONNECT_INTERVAL;
		private int intCurrentNickIndex = 0;
		private bool bTryOtherNicks = true;

		private ClientSocket sckNetwork;
		private ChannelCollection channels;
		/// <summary>
		/// tmrDuration ticks every second to count connected time in lDuration; tmrMonitor fires
		/// once per start and drives reconnect attempts.
		/// </summary>
		private System.Timers.Timer tmrDuration;
		private System.Timers.Timer tmrMonitor;
		private long lDuration = 0;
		/// <summary>
		/// Backing delegates for the public events declared below.
		/// </summary>
		private NetworkEventHandler NetworkReconnecting;
		private NetworkEventHandler NetworkConnected;
		private NetworkEventHandler NetworkDisconnected;
		private NetworkNoticeEventHandler NetworkNoticeReceived;
		private NetworkErrorOccuredEventHandler NetworkErrorOccured;
		private NetworkDCCFileSendMessageEventHandler NetworkDCCFileSendMessage;
		private NetworkFServeFileSendNoticeEventHandler NetworkFServeFileSendNotice;
		private NetworkXDCCAdMessageReceivedHandler NetworkXDCCAdMessageReceived;
		private NetworkXDCCFileSendNoticeEventHandler NetworkXDCCFileSendNotice;
		private NetworkXDCCRemotelyQueuedNoticeEventHandler NetworkXDCCRemotelyQueuedNotice;
		private NetworkDCCFileAcceptMessageEventHandler NetworkDCCFileAcceptMessage;
		private NetworkFServeAdMessageReceivedHandler NetworkFServeAdMessageReceived;
		private NetworkFServeChatMessageEventHandler NetworkDCCFServeChatMessage;
		private NetworkFServeChatNoticeEventHandler NetworkDCCFServeChatNotice;
		private NetworkXDCCConnectionCloseEventHandler NetworkConnectionClosedNotice;
		private NetworkXDCCQueueStatusEventHandler NetworkQueueStatusChangedNotice;
		private NetworkXDCCQueueStatusEventHandler NetworkXDCCAlreadyQueuedNotice;
		private NetworkXDCCQueueStatusEventHandler NetworkXDCCTooManyTransfersNotice;
		private EventHandler DurationTick;
		private EventHandler BytesStatusChange;
		private EventHandler NetworkReconnectTimedout;
		private ErrorNoSuchNickEventHandler NoSuchNickError;
		private ReplyWhoIsIdleEventHandler WhoIsIdleReply;
		private ReplyEndOfWhoIsEventHandler EndOfWhoIsReply;
		private ReplyWhoIsChannelsEventHandler WhoIsChannelsReply;

		public System.Windows.Forms.ContainerControl m_sender = null;

		#endregion

		#region Constructor & Properties

		/// <summary>
		/// Constructs a new network object.
		/// </summary>
		/// <param name="name">The real name to use on the network.</param>
		/// <param name="others">Other nicks to use if the first one fails.</param>
		/// <param name="email">The email to use on the network.</param>
		/// <param name="nick">The nick to use on the network.</param>
		/// <param name="tryothernicks">Indicates whether to try a generated nick when all the given nicks fail.</param>
		/// <param name="sinfo">ServerInfo object containing the server information.</param>
		public Network(string name,string[] others,string email,string nick,bool tryothernicks,ServerInfo sinfo)
		{
			// The duration timer starts ticking here. A tick while the socket is not connected
			// zeroes lDuration and stops the timer, and sckNetwork_Connected starts it again.
			tmrDuration = new System.Timers.Timer();
			tmrDuration.AutoReset = true;
			tmrDuration.Interval = 1000;
			tmrDuration.Enabled = true;
			tmrDuration.Elapsed+=new ElapsedEventHandler(tmrDuration_Elapsed);
		
			// Because the monitor is enabled here, it elapses after intReconnectInterval even if
			// Connect is never called, and its handler then starts a connect attempt.
			// NetworkConnect stops and restarts it, so calling Connect sooner delays that first
			// elapse.
			tmrMonitor = new System.Timers.Timer();
			tmrMonitor.AutoReset = false;
			tmrMonitor.Interval = intReconnectInterval;
			tmrMonitor.Enabled = true;
			tmrMonitor.Elapsed+=new ElapsedEventHandler(tmrMonitor_Elapsed);

			serverinfo = sinfo;
			strNick = nick;
			strRealName = name;
			strEmail = email;
			strOtherNicks = others;
			bTryOtherNicks = tryothernicks;

			channels = new ChannelCollection();

			networkstatus = NETWORK_STATUS.IDLE;

			// Socket handlers are attached last, after every field they read has been set.
			sckNetwork = new ClientSocket();

			sckNetwork.ConnectSuccess+=new System.EventHandler(this.sckNetwork_Connected);
			sckNetwork.Closed+=new System.EventHandler(this.sckNetwork_Closed);
			sckNetwork.DataArrival+=new System.EventHandler(this.sckNetwork_DataArrival);
			sckNetwork.ErrorOccuring+=new ClientSocket.ErrorEventHandler(this.sckNetwork_Error);
		}

		/// <summary>
		/// Gets the current status of the network.
		/// </summary>
		public NETWORK_STATUS NETWORKSTATUS{get{return networkstatus;}}
		/// <summary>
		/// Gets or sets the index of the network in the Networks array.
		/// </summary>
		public int Index{get{return index;} set{index = value;}}
		/// <summary>
		/// Gets or sets the Host of the network to connect to.
		/// </summary>
		public string Host{get{return serverinfo.Host;} set{serverinfo.Host = value;}}
		/// <summary>
		/// Gets or sets the name of the network.
		/// </summary>
		public string Name{get{return serverinfo.Name;} set{serverinfo.Name = value;}}
		/// <summary>
		/// Gets the socket used to connect to the network.
		/// </summary>
		public ClientSocket Socket{get{return sckNetwork;}}
		/// <summary>
		/// Gets or sets the port on the server to connect to.
		/// </summary>
		public int Port{get{return serverinfo.Port;} set{serverinfo.Port = value;}}
		/// <summary>
		/// Gets or sets a value used to determine if to log events to the network log or not.
		/// </summary>
		public bool LogEvents{get{return bLogEvents;} set{bLogEvents = value;}}
		/// <summary>
		/// Gets or Sets a value used to determine if to log errors to the network log or not.
		/// </summary>
		public bool LogErrors{get{return bLogErrors;} set{bLogErrors = value;}}
		/// <summary>
		/// Gets a value indicating whether a user is connected to a server.
		/// </summary>
		public bool IsConnected{get{return sckNetwork.Connected;}}
		/// <summary>
		/// Gets the number of people connected in all channels.
		/// </summary>
		public int TotalUsers{get{return intTotalUsers;}}
		/// <summary>
		/// Gets the collection of joined channels to the current network.
		/// </summary>
		public ChannelCollection Channels{get{return channels;}}
		#endregion

		#region Events and Delegates

		/// <summary>
		/// Occurs when we automatically reconnect to the network.
		/// </summary>
		public event NetworkEventHandler OnNetworkReconnecting
		{
			// Each event adds to or removes from a private delegate field. The raising code checks
			// that field for null, so an event with no subscribers is skipped.
			add
			{
				NetworkReconnecting += value;
			}
			remove
			{
				NetworkReconnecting -= value;
			}
		}

		/// <summary>
		/// Occurs when we connect to the network.
		/// </summary>
		public event NetworkEventHandler OnNetworkConnected
		{
			add
			{
				NetworkConnected += value;
			}
			remove
			{
				NetworkConnected -= value;
			}
		}

		/// <summary>
		/// Occurs when a disconnection from a network happens.
		/// </summary>
		public event NetworkEventHandler OnNetworkDisonnected
		{
			add
			{
				NetworkDisconnected += value;
			}
			remove
			{
				NetworkDisconnected -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a notice.
		/// </summary>
		public event NetworkNoticeEventHandler OnNetworkNoticeReceived
		{
			add
			{
				NetworkNoticeReceived += value;
			}
			remove
			{
				NetworkNoticeReceived -= value;
			}
		}

		/// <summary>
		/// Occurs when an error on the socket occures.
		/// </summary>
		public event NetworkErrorOccuredEventHandler OnNetworkErrorOccured
		{
			add
			{
				NetworkErrorOccured += value;
			}
			remove
			{
				NetworkErrorOccured -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a DCC SEND message.
		/// </summary>
		public event NetworkDCCFileSendMessageEventHandler OnDCCFileSendMessage
		{
			add
			{
				NetworkDCCFileSendMessage += value;
			}
			remove
			{
				NetworkDCCFileSendMessage -= value;
			}
		}

		/// <summary>
		/// Occurs when we Receive a send notice from FServe.
		/// </summary>
		public event NetworkFServeFileSendNoticeEventHandler OnFServeFileSendNotice
		{
			add
			{
				NetworkFServeFileSendNotice += value;
			}
			remove
			{
				NetworkFServeFileSendNotice -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive an XDCC ad.
		/// </summary>
		public event NetworkXDCCAdMessageReceivedHandler OnXDCCAdReceived
		{
			add
			{
				NetworkXDCCAdMessageReceived += value;
			}
			remove
			{
				NetworkXDCCAdMessageReceived -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a notice indicating that we are receiving a file.
		/// </summary>
		public event NetworkXDCCFileSendNoticeEventHandler OnXDCCFileSendNotice
		{
			add
			{
				NetworkXDCCFileSendNotice += value;
			}
			remove
			{
				NetworkXDCCFileSendNotice -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a notice indicating that we transfer is remotely queued.
		/// </summary>
		public event NetworkXDCCRemotelyQueuedNoticeEventHandler OnXDCCRemotelyQueuedNotice
		{
			add
			{
				NetworkXDCCRemotelyQueuedNotice += value;
			}
			remove
			{
				NetworkXDCCRemotelyQueuedNotice -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a DCC Accept message.
		/// </summary>
		public event NetworkDCCFileAcceptMessageEventHandler OnDCCFileAcceptMessage
		{
			add
			{
				NetworkDCCFileAcceptMessage += value;
			}
			remove
			{
				NetworkDCCFileAcceptMessage -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a fserve ad.
		/// </summary>
		public event NetworkFServeAdMessageReceivedHandler OnFServeAdReceived
		{
			add
			{
				NetworkFServeAdMessageReceived += value;
			}
			remove
			{
				NetworkFServeAdMessageReceived -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a DCC Chat message to initiate connection to a FServe.
		/// </summary>
		public event NetworkFServeChatMessageEventHandler OnDCCFServeChatMessage
		{
			add
			{
				NetworkDCCFServeChatMessage += value;
			}
			remove
			{
				NetworkDCCFServeChatMessage -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive an FServe chat notice.
		/// </summary>
		public event NetworkFServeChatNoticeEventHandler OnDCCFServeChatNotice
		{
			add
			{
				NetworkDCCFServeChatNotice += value;
			}
			remove
			{
				NetworkDCCFServeChatNotice -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a notice indicating that an XDCC bot has closed our connection.
		/// </summary>
		public event NetworkXDCCConnectionCloseEventHandler OnConnectionClosedNotice
		{
			add
			{
				NetworkConnectionClosedNotice += value;
			}
			remove
			{
				NetworkConnectionClosedNotice -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a notice indicating that our queue position in an XDCC bot has changed.
		/// </summary>
		public event NetworkXDCCQueueStatusEventHandler OnQueueStatusChangedNotice
		{
			add
			{
				NetworkQueueStatusChangedNotice += value;
			}
			remove
			{
				NetworkQueueStatusChangedNotice -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a notice indicating that the requested file is already queued or being sent.
		/// </summary>
		public event NetworkXDCCQueueStatusEventHandler OnXDCCAlreadyQueuedNotice
		{
			add
			{
				NetworkXDCCAlreadyQueuedNotice += value;
			}
			remove
			{
				NetworkXDCCAlreadyQueuedNotice -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive a notice indicating that we are queued due to too many transfers.
		/// </summary>
		public event NetworkXDCCQueueStatusEventHandler OnXDCCTooManyTransfersNotice
		{
			add
			{
				NetworkXDCCTooManyTransfersNotice += value;
			}
			remove
			{
				NetworkXDCCTooManyTransfersNotice -= value;
			}
		}

		/// <summary>
		/// Occurs when the timer interval has passed.
		/// </summary>
		public event EventHandler OnDurationTick
		{
			add
			{
				DurationTick += value;
			}
			remove
			{
				DurationTick -= value;
			}
		}

		/// <summary>
		/// Occurs when a send / receive takes place.
		/// </summary>
		public event EventHandler OnBytesStatusChange
		{
			add
			{
				BytesStatusChange += value;
			}
			remove
			{
				BytesStatusChange -= value;
			}
		}

		/// <summary>
		/// Occurs when we fail to reconnect to a network after 30 times.
		/// </summary>
		public event EventHandler OnNetworkReconnectTimedout
		{
			add
			{
				NetworkReconnectTimedout += value;
			}
			remove
			{
				NetworkReconnectTimedout -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive an error message indicating that a nick does not exist.
		/// </summary>
		public event ErrorNoSuchNickEventHandler ErrorNoSuchNick
		{
			add
			{
				NoSuchNickError += value;
			}
			remove
			{
				NoSuchNickError -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive reply from server about who is information.
		/// </summary>
		public event ReplyWhoIsIdleEventHandler ReplyWhoIsIdle
		{
			add
			{
				WhoIsIdleReply += value;
			}
			remove
			{
				WhoIsIdleReply -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive reply from server about ending who is information.
		/// </summary>
		public event ReplyEndOfWhoIsEventHandler ReplyEndOfWhoIs
		{
			add
			{
				EndOfWhoIsReply += value;
			}
			remove
			{
				EndOfWhoIsReply -= value;
			}
		}

		/// <summary>
		/// Occurs when we receive reply from server about who is channels information.
		/// </summary>
		public event ReplyWhoIsChannelsEventHandler ReplyWhoIsChannels
		{
			add
			{
				WhoIsChannelsReply += value;
			}
			remove
			{
				WhoIsChannelsReply -= value;
			}
		}

		#endregion

		#region Connection Functionality

		/// <summary>
		/// Connects to the current network.
		/// </summary>
		public void Connect()
		{			
			// Resetting the count gives a manual connect the full MAX_RETRIES attempts. The
			// connect runs on a background thread named after the network, so the caller returns
			// at once and the thread does not keep the process alive.
			intRetryCount = 0;
			Thread thrd = new Thread(new ThreadStart(NetworkConnect));
			thrd.Name = this.serverinfo.Name;
			thrd.IsBackground = true;
			thrd.Start();
		}

		private void DisableMonitor()
		{
			// Timer.Stop sets Enabled to false, so this does nothing when the monitor is already
			// stopped.
			if(tmrMonitor.Enabled)
			{
				tmrMonitor.Stop();
			}
		}

		private void NetworkConnect()
		{
			// Counters and the auto-join position start fresh on every attempt, both after Connect
			// and on reconnects from tmrMonitor_Elapsed.
			lTotalBytesSent = 0;
			lTotalBytesReceived = 0;
			lBytesSent = 0;
			lBytesReceived = 0;

			intTotalUsers = 0;
			intTotalChannels = 0;
			intChannelJoinIndex = 0;

			networkstatus = NETWORK_STATUS.CONNECTING;

			DisableMonitor();

			// Restarting the one-shot monitor arms the retry: if sckNetwork_Connected does not
			// stop it within intReconnectInterval ms, tmrMonitor_Elapsed runs and tries again.
			tmrMonitor.AutoReset = false;
			tmrMonitor.Interval = intReconnectInterval;
			tmrMonitor.Start();
			
			try
			{
				sckNetwork.Connect(serverinfo.Host,serverinfo.Port);
			}
			catch(Exception ex)
			{
				// A failure thrown by the connect call is reported but leaves the monitor running,
				// so the next attempt still happens on schedule.
				if(NetworkErrorOccured != null)
				{
					NetworkErrorOccured(this,new NetworkErrorEventArgs(serverinfo.Name,serverinfo.Port,ex));
				}
			}
		}		

		/// <summary>
		/// Disconnect from the current network.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				// SendText ends by setting IDLE or RECEIVEMODE, so DISCONNECTING must be set after
				// it or it would be overwritten. Once DISCONNECTING is set, incoming data is
				// ignored and sckNetwork_Closed arms no reconnect. If SendText throws, the status
				// is left unchanged and the error event is raised.
				SendText("QUIT :I was using Spider.Net");
				networkstatus = NETWORK_STATUS.DISCONNECTING;
			}
			catch(Exception ex)
			{
				if(NetworkErrorOccured != null)
				{
					NetworkErrorOccured(this,new NetworkErrorEventArgs(serverinfo.Name,serverinfo.Port,ex));
				}
			}
		}

		#endregion

		#region Socket Event Handlers

		private void sckNetwork_Connected(object sender, System.EventArgs e)
		{
			// Logging is best effort: any file error is swallowed so it cannot stop the connect
			// handling below. The Logs folder is created under the current working directory when
			// it is missing.
			if(bLogEvents)
			{
				try
				{
					StreamWriter swLogger;

					if(!File.Exists(@"Logs\Network-" + serverinfo.Name + "-MessageLine.log"))
					{
						if(!Directory.Exists("Logs"))
						{
							DirectoryInfo di = new DirectoryInfo(".");
							di.CreateSubdirectory("Logs");
						}

						swLogger = File.CreateText(@"Logs\Network-" + serverinfo.Name + "-MessageLine.log");
					}
					else
					{
						swLogger = File.AppendText(@"Logs\Network-" + serverinfo.Name + "-MessageLine.log");
					}
					
					swLogger.WriteLine("************************************************************");
					swLogger.WriteLine("Connection Established: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
					swLogger.WriteLine("************************************************************");
					swLogger.Close();
				}
				catch
				{
				}
			}

			// A successful connect cancels the pending retry and starts a new run of retries.
			DisableMonitor();
			intRetryCount = 0;

			networkstatus = NETWORK_STATUS.CONNECTED;

			// The duration timer may have stopped itself while the socket was down, so it is
			// restarted here.
			tmrDuration.AutoReset = true;
			tmrDuration.Interval = 1000;
			tmrDuration.Enabled = true;
			tmrDuration.Start();
			
			// Registration: USER sends the real name as the user name, the local host and the
			// server host in quotes, and the real name again, followed by NICK. A 433 or 436 reply
			// to the NICK leads to ProceedToUseOtherNick, and an end-of-MOTD reply starts the
			// auto-join chain.
			SendText("USER " + strRealName + " \"" + sckNetwork.LocalHost + "\" \"" + serverinfo.Host + "\" :" + strRealName);
			SendText("NICK " + strNick);

			// NetworkConnected fires once the registration lines are sent, before the server has
			// accepted the nick.
			if(NetworkConnected != null)
			{
				NetworkConnected(this,new NetworkEventArgs(serverinfo.Name,serverinfo.Host,serverinfo.Port));
			}
		}

		private void sckNetwork_Closed(object sender, System.EventArgs e)
		{
			if(bLogEvents)
			{
				try
				{
					StreamWriter swLogger;

					if(!File.Exists(@"Logs\Network-" + serverinfo.Name + "-MessageLine.log"))
					{
						if(!Directory.Exists("Logs"))
						{
							DirectoryInfo di = new DirectoryInfo(".");
							di.CreateSubdirectory("Logs");
						}

						swLogger = File.CreateText(@"Logs\Network-" + serverinfo.Name + "-MessageLine.log");
					}
					else
					{
						swLogger = File.AppendText(@"Logs\Network-" + serverinfo.Name + "-MessageLine.log");
					}
					
					swLogger.WriteLine("************************************************************");
					swLogger.WriteLine("Connection Disconnected: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
					swLogger.WriteLine("************************************************************");
					swLogger.Close();
				}
				catch
				{
				}
			}

			// Tracked users and channels are dropped because a server keeps no memberships across
			// a disconnect. intTotalUsers and intTotalChannels are left as they are until the next
			// NetworkConnect resets them.
			for(int i = 0, m = channels.Count; i < m; i++)
			{
                Channel ch = channels[i];
				ch.Users.Clear();
			}

			channels.Clear();

			// Only a drop from a live state arms a reconnect. During CONNECTING or RECONNECTING,
			// the monitor armed by NetworkConnect is already pending, and DISCONNECTING means
			// Disconnect requested the close, so no retry is armed.
			switch(networkstatus)
			{
				case NETWORK_STATUS.CONNECTED:
				case NETWORK_STATUS.IDLE:
				case NETWORK_STATUS.RECEIVEMODE:
				case NETWORK_STATUS.SENDMODE:
				case NETWORK_STATUS.SENDANDRECEIVEMODE:
				{
					DisableMonitor();
					tmrMonitor.AutoReset = false;
					tmrMonitor.Interval = intReconnectInterval;
					tmrMonitor.Start();
					break;
				}
				case NETWORK_STATUS.CONNECTING:
				{break;}
				case NETWORK_STATUS.RECONNECTING:
				{break;}
				case NETWORK_STATUS.DISCONNECTING:
				{break;}
			}

			// The status is changed only after the switch, because the switch has to see the state
			// from before the close.
			networkstatus = NETWORK_STATUS.DISCONNECTED;

			if(NetworkDisconnected != null)
			{
				NetworkDisconnected(this,new NetworkEventArgs(serverinfo.Name,serverinfo.Host,serverinfo.Port));
			}
		}

		/// <summary>
		/// Returns text only when it ends a line, with anything buffered from earlier chunks placed
		/// in front; otherwise it appends the text to strBuffer and returns null.
		/// </summary>
		private string BuildServerLine(string text)
		{
			// If "PING :ab" arrives without CRLF, it is buffered and null is returned; a later
			// "c\r\n" returns "PING :abc\r\n" and empties the buffer. A chunk that ends mid-line
			// is buffered whole, so complete lines earlier in it are passed on only when a later
			// chunk ends with CRLF.
			if(text.EndsWith(Crlf))
			{
				if(strBuffer != "")
				{
					strBuffer += text;
					string tmp = strBuffer;
					strBuffer = "";
					return tmp;
				}
				else
				{
					return text;
				}
			}
			else
			{
				strBuffer += text;
				return null;
			}

		}

		/// <summary>
		/// Splits CRLF-joined text into lines without their terminators. "A\r\nB\r\n" yields A and
		/// then B, leaving the loop once index reaches the length; "A\r\nB" also yields B as a
		/// final line without CRLF. Consecutive CRLFs produce empty strings.
		/// </summary>
		private ArrayList GetServerLines(string text)
		{
			ArrayList lines = new ArrayList();

			int index = 0;
			int lastindex = text.Length;

			int stringindex = text.IndexOf(Crlf,index);

			while(stringindex != -1 && index < lastindex)
			{
				int newlength = stringindex - index;
				string newtext = text.Substring(index,newlength);

				lines.Add(newtext);

				// Moves past the line and its two-character CRLF.
				index += 2 + newtext.Length;

				if(index >= lastindex)
				{
					break;
				}

				stringindex = text.IndexOf(Crlf,index);

				// When no CRLF is left, the remaining tail is added as a last line, and the loop
				// ends on the -1 index.
				if(stringindex == -1)
				{
					if(index < lastindex)
					{
						newlength = lastindex - index;
						newtext = text.Substring(index,newlength);
						lines.Add(newtext);
					}
				}
			}

			return lines;
		}

		/// <summary>
		/// Handles every chunk the socket delivers. It rebuilds complete lines, counts the traffic,
		/// optionally logs each line, and dispatches known commands by numeric id. Any exception in
		/// parsing or in a handler is caught for its line, so one bad line is skipped, the rest of
		/// that chunk is still handled, and nothing escapes to the socket.
		/// </summary>
		private void sckNetwork_DataArrival(object sender, System.EventArgs e)
		{
			// The command table is rebuilt for every chunk. Keys map to the switch cases below; a
			// key with no case there, such as NOTICE AUTH or the 001 to 005 welcome numerics, is
			// recognized and silently ignored rather than logged as unknown.
			Hashtable htCommands = new Hashtable(100,.5f);
			htCommands.Add("PING",0);
			htCommands.Add("JOIN",1);
			htCommands.Add("NOTICE AUTH",2);
			htCommands.Add("PRIVMSG",3);
			htCommands.Add("NOTICE",4);
			htCommands.Add("366",5);
			htCommands.Add("376",6);
			htCommands.Add("401",7);
			htCommands.Add("422",8);
			htCommands.Add("437",9);
			htCommands.Add("470",10);
			htCommands.Add("471",11);
			htCommands.Add("405",12);
			htCommands.Add("473",13);
			htCommands.Add("474",14);
			htCommands.Add("475",15);
			htCommands.Add("477",16);
			htCommands.Add("479",17);
			htCommands.Add("433",18);
			htCommands.Add("436",19);
			htCommands.Add("372",20);
			htCommands.Add("375",21);
			htCommands.Add("001",22);
			htCommands.Add("002",23);
			htCommands.Add("003",24);
			htCommands.Add("004",25);
			htCommands.Add("005",26);
			htCommands.Add("251",27);
			htCommands.Add("252",28);
			htCommands.Add("254",29);
			htCommands.Add("255",30);
			htCommands.Add("265",31);
			htCommands.Add("266",32);
			htCommands.Add("250",33);
			htCommands.Add("332",34);
			htCommands.Add("333",35);
			htCommands.Add("353",36);
			htCommands.Add("QUIT",37);
			htCommands.Add("PART",38);
			htCommands.Add("MODE",39);
			htCommands.Add("KILL",40);
			htCommands.Add("KICK",41);
			htCommands.Add("NICK",42);
			htCommands.Add("311",43);
			htCommands.Add("312",44);
			htCommands.Add("317",45);
			htCommands.Add("318",46);
			htCommands.Add("319",47);
            htCommands.Add("338", 48);

			// While disconnecting, chunks are neither read nor processed.
			if(networkstatus == NETWORK_STATUS.DISCONNECTING)
			{
				return;
			}
			
			// Mirrors SendText: a chunk that arrives during a send switches to SENDANDRECEIVEMODE,
			// and the block at the end restores SENDMODE or IDLE.
			if(networkstatus == NETWORK_STATUS.SENDMODE)
			{
				networkstatus = NETWORK_STATUS.SENDANDRECEIVEMODE;
			}
			else
			{
				networkstatus = NETWORK_STATUS.RECEIVEMODE;
			}

			string strLine = "";

			string text = sckNetwork.GetArrivedText(true,ClientSocket.TextEncodingTypes.Utf8);
			string line = BuildServerLine(text);
			// Traffic is counted by passing the decoded text through ASCII, which gives one byte
			// per character, so a multi-byte UTF-8 character counts as one.
			byte[] bytesReceived = System.Text.Encoding.ASCII.GetBytes(text);
			lBytesReceived = bytesReceived.LongLength;
			lTotalBytesReceived += bytesReceived.LongLength;

			if(BytesStatusChange != null)
			{
				BytesStatusChange(this,new EventArgs());
			}

			lBytesReceived = 0;

			// Nothing is dispatched until a chunk completes a line; until then the text waits in
			// strBuffer.
			if(line != null)
			{
				ArrayList arrLines = GetServerLines(line);

				for(int i = 0; i < arrLines.Count; i++)
				{					
					string linedata = (string)arrLines[i];

					try
					{
						if(bLogEvents)
						{
							try
							{
								StreamWriter swLogger;

								if(!File.Exists(@"Logs\Network-" + serverinfo.Name + "-MessageLine.log"))
								{
									if(!Directory.Exists("Logs"))
									{
										DirectoryInfo di = new DirectoryInfo(".");
										di.CreateSubdirectory("Logs");
									}

									swLogger = File.CreateText(@"Logs\Network-" + serverinfo.Name + "-MessageLine.log");
								}
								else
								{
									swLogger = File.AppendText(@"Logs\Network-" + serverinfo.Name + "-MessageLine.log");
								}

								swLogger.WriteLine(linedata);
								swLogger.Close();
							}
							catch
							{
							}
						}

						if(HasCommand(linedata))
						{
							// IRC formatting codes are stripped before the command is read, and
							// strLine keeps the stripped text for the error log.
							IrcCodeHandler.StripCodes sc = new IrcCodeHandler.StripCodes(linedata);
                            linedata = sc.Text;
							strLine = linedata;

							string lineCommand = GetLineCommand(linedata);

							// A command missing from the table is written to the UnknownCodes log
							// when event logging is on, and the line is skipped.
							if(!htCommands.ContainsKey(lineCommand))
							{
								if(bLogEvents)
								{
									try
									{
										StreamWriter swLogger;

										if(!File.Exists(@"Logs\Network-" + serverinfo.Name + "-UnknownCodes.log"))
										{
											if(!Directory.Exists("Logs"))
											{
												DirectoryInfo di = new DirectoryInfo(".");
												di.CreateSubdirectory("Logs");
											}

											swLogger = File.CreateText(@"Logs\Network-" + serverinfo.Name + "-UnknownCodes.log");
										}
										else
										{
											swLogger = File.AppendText(@"Logs\Network-" + serverinfo.Name + "-UnknownCodes.log");
										}
									
										swLogger.WriteLine(linedata);
										swLogger.Close();
									}
									catch
									{
									}
								}

								continue;
							}

							switch((int)htCommands[lineCommand])
							{
								#region Commands Used by .NET IRC
								case 0:
								{
									// Answering PING right away keeps the server from dropping the
									// connection.
									PING ping = ServerResponses.Ping(linedata);
									SendText(ping.PongLine);
									break;
								}
								case 1:
								{
									JOIN join = ServerResponses.Join(linedata);
									ProcessChannelJoinMessage(join);
									break;
								}		
								case 3:
								{
									// Direct messages are matched against our nick without regard
									// to case. Order matters: a message containing DCC CHAT takes
									// the file-server chat path before DCC SEND is checked, and
									// DCC ACCEPT must start the message. Messages to other targets
									// go to the XDCC check first, so text that both managers
									// accept is handled only as an XDCC ad.
									PRIVMSG msg = ServerResponses.PrivateMessage(linedata);

									// Check if this is a direct (to me) message, or a by a xdcc bot.
									if(msg.To.ToUpper() == strNick.ToUpper())
									{
										//Check if this is a DCC CHAT  messasge
										if(msg.Message.IndexOf("DCC CHAT") != -1)
										{
											ProcessFServeChatMessage(msg);
										}
										else if(msg.Message.IndexOf("DCC SEND") != -1)
										{
											ProcessDCCFileSendMessage(msg);
										}
										else if(msg.Message.StartsWith("DCC ACCEPT"))
										{
											ProcessDCCFileAcceptMessage(msg);
										}
									}
									else
									{
										//Check if this is a XDCC AD PRIVMSG
										if(XDCCBotManager.IsXDCCBotMessage(msg.Message))
										{
											ProcessXDCCAdMessage(msg);
										}
										else if(FServeManager.IsFServeMessage(msg.Message))
										{
											ProcessFServeAdMessage(msg);
										}
									}

									// Every PRIVMSG, direct or not, is logged as sender and text
									// when event logging is on.
									if(bLogEvents)
									{
										try
										{
											StreamWriter swLogger;
											if(!File.Exists(@"Logs\Network-" + serverinfo.Name + "-PRIVMSG.log"))
											{
												if(!Directory.Exists("Logs"))
												{
													DirectoryInfo di = new DirectoryInfo(".");
													di.CreateSubdirectory("Logs");
												}

												swLogger = File.CreateText(@"Logs\Network-" + serverinfo.Name + "-PRIVMSG.log");
											}
											else
											{
												swLogger = File.AppendText(@"Logs\Network-" + serverinfo.Name + "-PRIVMSG.log");
											}


											swLogger.WriteLine(msg.UserInformation.Nick + " :" + msg.Message);
											swLogger.Close();
										}
										catch
										{
										}
									}
									break;
								}
								case 4:
								{
									// Only notices to our nick are classified. The prefixes are
									// tested in order and the first match wins, so DCC Fserve is
									// checked before DCC Send, and both the two-asterisk and
									// three-asterisk forms of the bot messages are accepted.
									NOTICE notice = ServerResponses.Notice(linedata);
								
									if(notice.To.ToUpper() == strNick.ToUpper())
									{
										//Check if this is an FServe chat notice.
										if(notice.Message.IndexOf("DCC Fserve") != -1)
										{
											ProcessFServeChatNotice(notice);
										}
										else
										{
											if(notice.Message.IndexOf("DCC Send") != -1)
											{
												ProcessFServeFileSendNotice(notice);
											}
											else
											{
												if(notice.Message.StartsWith("*** Sending"))
												{
													ProcessXDCCFileSendNotice(notice);
												}
												else
												{
													if(notice.Message.StartsWith("** Sending"))
													{
														ProcessXDCCFileSendNotice(notice);
													}
													else
													{
														if(notice.Message.StartsWith("*** Closing Connection"))
														{
															ProcessXDCCConnectionCloseNotice(notice);
														}
														else
														{
															if(notice.Message.StartsWith("** Closing Connection"))
															{
																ProcessXDCCConnectionCloseNotice(notice);
															}
															else
															{
																if(notice.Message.StartsWith("*** All Slots"))
																{
																	ProcessXDCCRemotelyQueuedNotice(notice);
																}
																else
																{
																	if(notice.Message.StartsWith("** All Slots"))
																	{
																		ProcessXDCCRemotelyQueuedNotice(notice);
																	}
																	else
																	{
																		if(notice.Message.StartsWith("You have been"))
																		{
																			ProcessXDCCQueueStatusNotice(notice);
																		}
																		else
																		{
																			if(notice.Message.StartsWith("Queuing"))
																			{
																				ProcessXDCCRemotelyQueuedNotice(notice);
																			}
																			else
																			{
																				if(notice.Message.StartsWith("Queued"))
																				{
																					ProcessXDCCRemotelyQueuedNotice(notice);
																				}
																				else
																				{
																					if(notice.Message.StartsWith("*** You have a"))
																					{
																						ProcessXDCCQueueStatusNotice(notice);
																					}
																					else
																					{
																						if(notice.Message.StartsWith("** You have a"))
																						{
																							ProcessXDCCQueueStatusNotice(notice);
																						}
																						else
																						{
																							if(notice.Message.StartsWith("*** You can only have"))
																							{
																								ProcessXDCCTooManyTransfersNotice(notice);
																							}
																							else
																							{
																								if(notice.Message.StartsWith("** You can only have"))
																								{
																									ProcessXDCCTooManyTransfersNotice(notice);
																								}
																								else
																								{
																									if(notice.Message.StartsWith("*** You already"))
																									{
																										ProcessXDCCAlreadyQueuedNotice(notice);
																									}
																									else
																									{
																										if(notice.Message.StartsWith("Sorry, that"))
																										{
																											ProcessXDCCAlreadyQueuedNotice(notice);
																										}
																										else
																										{
																											if(notice.Message.StartsWith("There are too many sends in progress"))
																											{
																												ProcessXDCCAlreadyQueuedNotice(notice);							
																											}
																											else
																											{
																												if(notice.Message.StartsWith("** You already"))
																												{
																													ProcessXDCCAlreadyQueuedNotice(notice);
																												}
																												else
																												{
																													if(notice.Message.StartsWith("That queue already"))
																													{
																														ProcessXDCCAlreadyQueuedNotice(notice);
																													}
																												}
																											}
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
										// Raised for every notice to our nick, whether or not a
										// prefix matched, after any specific handler has run.
										if(NetworkNoticeReceived != null)
										{
											NetworkNoticeReceived(this,new NetworkNoticeEventArgs(notice.Message,notice.UserInformation.Nick,serverinfo.Name,DateTime.Now));
										}
									}

									if(bLogEvents && notice.To.ToUpper() == strNick.ToUpper())
									{
										try
										{
											StreamWriter swLogger;

											if(!File.Exists(@"Logs\Network-" + serverinfo.Name + "-NOTICEMSG.log"))
											{
												if(!Directory.Exists("Logs"))
												{
													DirectoryInfo di = new DirectoryInfo(".");
													di.CreateSubdirectory("Logs");
												}

												swLogger = File.CreateText(@"Logs\Network-" + serverinfo.Name + "-NOTICEMSG.log");
											}
											else
											{
												swLogger = File.AppendText(@"Logs\Network-" + serverinfo.Name + "-NOTICEMSG.log");
											}

											swLogger.WriteLine(notice.UserInformation.Nick + " :" + notice.Message);
											swLogger.Close();
										}
										catch
										{
										}
									}
									break;
								}	
								// 366, the end of a names list, moves the auto-join chain to the
								// next configured channel, so channels are joined one at a time.
								case 5:
								{
									ProceedToJoinNextChannel();
									break;
								}
								// 376, the end of the MOTD, starts the chain; 422, no MOTD, does
								// the same below, so servers without a MOTD still auto-join.
								case 6:
								{
									ProceedToJoinFirstChannel();
									break;
								}
								case 7:
								{
									ERR_NOSUCHNICK nonick = ServerResponses.ErrorNoSuchNick(linedata);
									ProcessErrorNoSuchNick(nonick);
									break;
								}
								case 8:
								{
									ProceedToJoinFirstChannel();
									break;
								}
								// These replies advance the chain as 366 does, so a channel that
								// produces one of them does not stop the remaining auto-joins.
								case 10:
								{
									ProceedToJoinNextChannel();
									break;
								}
								case 11:
								{
									ProceedToJoinNextChannel();
									break;
								}
								case 12:
								{
									ProceedToJoinNextChannel();
									break;
								}
								case 13:
								{
									ProceedToJoinNextChannel();
									break;
								}
								case 14:
								{
									ProceedToJoinNextChannel();
									break;
								}
								case 15:
								{
									ProceedToJoinNextChannel();
									break;
								}
								case 16:
								{
									ProceedToJoinNextChannel();
									break;
								}
								case 17:
								{
									ProceedToJoinNextChannel();
									break;
								}
								// 433 and 436 mean the requested nick cannot be used; each one
								// moves to the next alternate.
								case 18:
								{				
									ProceedToUseOtherNick();
									break;
								}							
								case 19:
								{				
									ProceedToUseOtherNick();
									break;
								}
								// Topic replies and names lists update only channels already in
								// the collection, and our own JOIN echo creates that entry first.
								case 34:
								{
									RPL_TOPIC rpl332 = ServerResponses.ReplyTopic(linedata);
									Process332Message(rpl332);
									break;
								}
								case 35:
								{
									RPL_TOPICWHOTIME rpl333 = ServerResponses.ReplyTopicWhoTime(linedata);
									Process333Message(rpl333);
									break;
								}
								case 36:
								{
									RPL_NAMREPLY name = ServerResponses.ReplyName(linedata);
									ProcessNamesListMessage(name);
									break;
								}
								case 37:
								{
									QUIT quit = ServerResponses.Quit(linedata);
									ProcessQuitMessage(quit);					
									break;
								}
								case 38:
								{
									PART part = ServerResponses.Part(linedata);
									ProcessPartMessage(part);
									break;
								}
								case 42:
								{
									NICK nick = ServerResponses.Nick(linedata);
									ProcessNickMessage(nick);
									break;
								}
								// WHOIS replies 317, 318 and 319 are forwarded as events; 311, 312
								// and 338 are recognized but ignored.
								case 45:
								{
									RPL_WHOISIDLE idle = ServerResponses.ReplyWhoIsIdle(linedata);
									ProcessReplyWhoIsIdle(idle);
									break;
								}						
								case 46:
								{
									RPL_ENDOFWHOIS eow = ServerResponses.ReplyEndOfWhoIs(linedata);
									ProcessReplyEndOfWhoIs(eow);
									break;
								}
								case 47:
								{
									RPL_WHOISCHANNELS rwhois = ServerResponses.ReplyWhoIsChannels(linedata);
									ProcessReplyWhoIsChannels(rwhois);
									break;
								}
								#endregion
							}
						}
					}
					catch(Exception ex)
					{				
						// When error logging is on, a failing line is logged with the time, the
						// exception details and the stripped line; otherwise it is dropped
						// silently, and the loop continues either way.
						if(bLogErrors)
						{
							try
							{
								StreamWriter swLogger;

								if(!File.Exists(@"Logs\Error-" + serverinfo.Name + ".log"))
								{
									if(!Directory.Exists("Logs"))
									{
										DirectoryInfo di = new DirectoryInfo(".");
										di.CreateSubdirectory("Logs");
									}

									swLogger = File.CreateText(@"Logs\Error-" + serverinfo.Name + ".log");
								}
								else
								{
									swLogger = File.AppendText(@"Logs\Error-" + serverinfo.Name + ".log");
								}

								swLogger.WriteLine("[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "] " + ex.Source + "\n" + ex.StackTrace + "\n" + ex.Message + "\n" + strLine);
								swLogger.WriteLine(swLogger.NewLine);
								swLogger.Close();
							}
							catch
							{

							}
						}
					}
				}
			}

			// Restores the mode from before the chunk: SENDMODE if a send overlapped, otherwise
			// IDLE, even when the status before the chunk was CONNECTED.
			if(networkstatus == NETWORK_STATUS.SENDANDRECEIVEMODE)
			{
				networkstatus = NETWORK_STATUS.SENDMODE;
			}
			else
			{
				networkstatus = NETWORK_STATUS.IDLE;
			}
		}
		#endregion

		#region Data Processing

		private void ProceedToUseOtherNick()
		{
			// Each nick error uses up the next alternate. intCurrentNickIndex is not reset on
			// connect, so alternates used on an earlier connection are not offered again.
			if(strOtherNicks.Length > 0 && intCurrentNickIndex < strOtherNicks.Length)
			{
				string nick = strOtherNicks[intCurrentNickIndex];
				intCurrentNickIndex++;
				strNick = nick;
				SendText("NICK " + strNick);
			}
			else
			{
				if(bTryOtherNicks)
				{
					// Once the alternates run out, a generated nick is tried: Next(999) gives 0 to
					// 998, padded to three digits, so 7 becomes spdr[007]. Each further nick error
					// draws a new one; when bTryOtherNicks is false, nothing is sent.
					Random generator = new Random();
					string random = generator.Next(999).ToString("000");
					strNick = "spdr[" + random + "]";
					SendText("NICK " + strNick);				
				}
			}
		}

		/// <summary>
		/// These forwarders wrap the parsed reply in its args type and raise the event only when
		/// there is a subscriber.
		/// </summary>
		private void ProcessErrorNoSuchNick(ERR_NOSUCHNICK errornosuchnick)
		{
			if(NoSuchNickError != null)
			{
				NoSuchNickError(this,new ErrorNoSuchNickEventArgs(errornosuchnick));
			}
		}

		private void ProcessReplyWhoIsIdle(RPL_WHOISIDLE replywhoisidle)
		{
			if(WhoIsIdleReply != null)
			{
				WhoIsIdleReply(this,new ReplyWhoIsIdleEventArgs(replywhoisidle));
			}
		}

		private void ProcessReplyEndOfWhoIs(RPL_ENDOFWHOIS replyendofwhois)
		{
			if(EndOfWhoIsReply != null)
			{
				EndOfWhoIsReply(this,new ReplyEndOfWhoIsEventArgs(replyendofwhois));
			}
		}

		private void ProcessReplyWhoIsChannels(RPL_WHOISCHANNELS replywhoischannels)
		{
			if(WhoIsChannelsReply != null)
			{
				WhoIsChannelsReply(this,new ReplyWhoIsChannelsEventArgs(replywhoischannels));
			}
		}

		/// <summary>
		/// A topic reply for a channel not in the collection is dropped by the null check.
		/// </summary>
		private void Process332Message(RPL_TOPIC msg332)
		{
			Channel currentChannel = channels[msg332.Channel];

			if(currentChannel != null)
			{
				currentChannel.Title = msg332.Title;
			}
		}

		/// <summary>
		/// Stores the host and time fields of the 333 reply as the channel's HostInformation and
		/// CreationTime.
		/// </summary>
		private void Process333Message(RPL_TOPICWHOTIME msg333)
		{
			Channel currentChannel = channels[msg333.Channel];

			if(currentChannel != null)
			{
				currentChannel.HostInformation = msg333.Host;
				currentChannel.CreationTime = msg333.Time;
			}
		}

		/// <summary>
		/// Take channels A (auto-join), B (no auto-join) and C (auto-join). The end of the MOTD
		/// joins A at index 0. The 366 for A raises the index to 1, recursion skips B to index 2,
		/// and C is joined. The 366 for C raises the index to 3, past Count, so nothing more is
		/// sent. Any 366, including one caused by a manual JoinChannel, advances the chain.
		/// </summary>
		private void ProceedToJoinNextChannel()
		{
			// Stops advancing once the index passes MAX_CHANNELS, which also bounds the recursion
			// that skips entries.
			if(intChannelJoinIndex > MAX_CHANNELS)
			{
				return;
			}

			intChannelJoinIndex++;

			if(intChannelJoinIndex < this.serverinfo.Channels.Count)
			{
				ChannelInfo ci = serverinfo.Channels[intChannelJoinIndex];

				if(ci != null)
				{
					if(ci.AutoJoin)
					{
						string strChannel = ci.Channel;
						
						// If the socket has dropped, no JOIN is sent and the chain stops until the
						// next connect resets the index.
						if(sckNetwork.Connected)
						{
							SendText("JOIN " + strChannel);						
						}
					}
					else
					{
						this.ProceedToJoinNextChannel();
					}
				}
			}
		}

		/// <summary>
		/// Starts at intChannelJoinIndex, which NetworkConnect sets to 0; a first entry without
		/// auto-join is passed over to ProceedToJoinNextChannel.
		/// </summary>
		private void ProceedToJoinFirstChannel()
		{		 
			ChannelInfo ci = serverinfo.Channels[intChannelJoinIndex];

			if(ci != null)
			{
				if(ci.AutoJoin)
				{
					string strChannel = ci.Channel;

					if(sckNetwork.Connected)
					{
						SendText("JOIN " + strChannel);						
					}
				}
				else
				{
					this.ProceedToJoinNextChannel();
				}
			}
		}

		/// <summary>
		/// Joins a channel on the current network.
		/// </summary>
		/// <param name="channel">The channel to join.</param>
		public void JoinChannel(string channel)
		{
			// Sends only while connected; the channel enters the collection when the server echoes
			// our JOIN, not here.
			if(sckNetwork.Connected)
			{
				SendText("JOIN " + channel);
			}
		}

		/// <summary>
		/// Leaves a specfied channel.
		/// </summary>
		/// <param name="channel">The channel to leave.</param>
		public void LeaveChannel(string channel)
		{
			// The channel leaves the collection only when the server echoes our PART to
			// ProcessPartMessage.
			if(sckNetwork.Connected)
			{
				SendText("PART " + channel);			
			}
		}

		/// <summary>
		/// Leaves all the channels.
		/// </summary>
		public void LeaveAllChannels()
		{
			// Builds a single comma-separated PART: channels #a and #b give "PART #a,#b", and the
			// position counter keeps a comma off the last name. Nothing is sent when no channels
			// are tracked.
			string strChannels = "";

			int index = 0;

			foreach(Channel ch in channels)
			{
				strChannels += ch.Name;

				if(index != channels.Count - 1)
				{
					strChannels += ",";
				}
 
				index++;
			}

			if(strChannels != "")
			{
				if(sckNetwork.Connected)
				{
					SendText("PART " + strChannels);
				}
			}
		}

		/// <summary>
		/// Renames the first user with the old nick in each channel and keeps the previous name in
		/// OldNick; the comparison is case-sensitive.
		/// </summary>
		private void ProcessNickMessage(NICK msgnick)
		{
			foreach(Channel ch in channels)
			{
				for(int i = 0; i < ch.Users.Count; i++)
				{
					if(ch.Users[i].Nick == msgnick.UserInformation.Nick)
					{
						ch.Users[i].OldNick = msgnick.UserInformation.Nick;
						ch.Users[i].Nick = msgnick.NewNick;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Removes only the first matching entry and decrements the total only if the user was
		/// found, so the count stays in step with the lists. Our own PART removes the channel.
		/// </summary>
		private void ProcessPartMessage(PART msgpart)
		{
			Channel currentChannel = channels[msgpart.Channel];
			
			if(currentChannel == null)
			{
				return;
			}

			if(msgpart.UserInformation.Nick == strNick)
			{
				// Our own PART removes all of that channel's users from the total before the
				// channel is dropped.
				intTotalUsers -= currentChannel.Users.Count;
				intTotalChannels--;
				channels.Remove(currentChannel);
				return;
			}

			User user = null;

			foreach(User u in currentChannel.Users)
			{
				if(u.Nick == msgpart.UserInformation.Nick)
				{
					user = u;
					break;
				}
			}

			if(user != null)
			{
				currentChannel.Users.Remove(user);
				intTotalUsers--;
			}
		}

		/// <summary>
		/// A quit removes the user from every channel that lists them and lowers intTotalUsers once
		/// per removal, matching how joins and names replies add once per channel.
		/// </summary>
		private void ProcessQuitMessage(QUIT msgquit)
		{
			foreach(Channel ch in channels)
			{
				User userToRemove = null;

				for(int i = 0; i < ch.Users.Count; i++)
				{
					if(ch.Users[i].Nick == msgquit.UserInformation.Nick)
					{	
						userToRemove = ch.Users[i];
						break;
					}
				}

				if(userToRemove != null)
				{
					ch.Users.Remove(userToRemove);
					intTotalUsers--;
				}
			}
		}

		private void ProcessDCCFileAcceptMessage(PRIVMSG msgPriv)
		{
			string line = msgPriv.Message;

			string[] msg = line.Split(' ');
			string fname = msg[2];
			int port = int.Parse(msg[3]);
			long resumepoint = long.Parse(msg[4]);

			if(NetworkDCCFileAcceptMessage != null)
			{
				NetworkDCCFileAcceptMessage(this,new DCCFileAcceptMessageEventArgs(msgPriv.UserInformation.Nick,fname,port,resumepoint,serverinfo.Name));
			}
		}

		/// <summary>
		/// Forwards the ad text unparsed, together with the sender and the network name.
		/// </summary>
		private void ProcessXDCCAdMessage(PRIVMSG msgPriv)
		{

			if(NetworkXDCCAdMessageReceived != null)
			{
				NetworkXDCCAdMessageReceived(this,new XDCCAdReceivedEventArgs(msgPriv.UserInformation.Nick,serverinfo.Name,msgPriv.Message));
			}
		}


		private void ProcessFServeChatNotice(NOTICE msgNotice)
		{
			string line = msgNotice.Message;
			int firstindex = line.IndexOf("(");
			int secondindex = line.IndexOf(")",firstindex);
			int diff = secondindex - firstindex;
			string ip = line.Substring(firstindex + 1,diff);
		}

		/// <summary>
		/// Handles notices that start with two or three asterisks and "Closing Connection";
		/// subscribers receive the full notice text.
		/// </summary>
		private void ProcessXDCCConnectionCloseNotice(NOTICE msgNotice)
		{
			string[] str = msgNotice.Message.Split(':');
			string clear = str[1].Trim();
		
			if(NetworkConnectionClosedNotice != null)
			{
				NetworkConnectionClosedNotice(this,new XDCCConnectionCloseEventArgs(msgNotice.Message));
			}			
		}

		/// <summary>
		/// This method and the next two raise different events with the same args type, built from
		/// the raw notice, the sender and the network name.
		/// </summary>
		private void ProcessXDCCQueueStatusNotice(NOTICE msgNotice)
		{	
			if(NetworkQueueStatusChangedNotice != null)
			{
				NetworkQueueStatusChangedNotice(this,new XDCCFileQueueNoticeEventArgs(msgNotice.Message,msgNotice.UserInformation.Nick,serverinfo.Name));
			}
		}

		private void ProcessXDCCAlreadyQueuedNotice(NOTICE msgNotice)
		{	

			if(NetworkXDCCAlreadyQueuedNotice != null)
			{
				NetworkXDCCAlreadyQueuedNotice(this,new XDCCFileQueueNoticeEventArgs(msgNotice.Message,msgNotice.UserInformation.Nick,serverinfo.Name));
			}
		}

		private void ProcessXDCCTooManyTransfersNotice(NOTICE msgNotice)
		{			
			if(NetworkXDCCTooManyTransfersNotice != null)
			{
				NetworkXDCCTooManyTransfersNotice(this,new XDCCFileQueueNoticeEventArgs(msgNotice.Message,msgNotice.UserInformation.Nick,serverinfo.Name));
			}
		}

		/// <summary>
		/// Covers the "All Slots", "Queuing" and "Queued" notices.
		/// </summary>
		private void ProcessXDCCRemotelyQueuedNotice(NOTICE msgNotice)
		{
			if(NetworkXDCCRemotelyQueuedNotice != null)
			{
				NetworkXDCCRemotelyQueuedNotice(this,new XDCCRemotelyQueuedNoticeEventArgs(msgNotice.Message,msgNotice.UserInformation.Nick,serverinfo.Name));
			}
		}

		private void ProcessFServeAdMessage(PRIVMSG msgPriv)
		{
			if(NetworkFServeAdMessageReceived != null)
			{
				NetworkFServeAdMessageReceived(this,new FServeAdReceivedEventArgs(msgPriv.UserInformation.Nick,msgPriv.To,serverinfo.Name,msgPriv.Message));
			}
		}

		private void ProcessFServeFileSendNotice(NOTICE msgNotice)
		{
		}

		/// <summary>
		/// The notice is parsed inside the args constructor, so only when there is a subscriber; a
		/// malformed notice throws there and the per-line catch drops it.
		/// </summary>
		private void ProcessXDCCFileSendNotice(NOTICE msgNotice)
		{
			if(NetworkXDCCFileSendNotice != null)
			{
				NetworkXDCCFileSendNotice(this,new XDCCFileSendNoticeEventArgs(msgNotice.Message,msgNotice.UserInformation.Nick,serverinfo.Name));
			}
		}

		private void ProcessDCCFileSendMessage(PRIVMSG msgPriv)
		{
			string line = msgPriv.Message;
			string strIP = DecodeIP(line.Split(' ')[3]);
			int intPort = int.Parse(line.Split(' ')[4]);
			long lFileSize = long.Parse(line.Split(' ')[5]);
			string strFileName = line.Split(' ')[2];

			if(NetworkDCCFileSendMessage != null)
			{
				NetworkDCCFileSendMessage(this,new DCCFileSendMessageEventArgs(msgPriv.UserInformation.Nick,strFileName,strIP,intPort,lFileSize,serverinfo.Name));
			}
		}

		/// <summary>
		/// Takes the IP and port from words 3 and 4 of the DCC CHAT line and attaches the last
		/// trigger sent to that nick, which lets a subscriber pair the chat with the request that
		/// led to it.
		/// </summary>
		private void ProcessFServeChatMessage(PRIVMSG msgPriv)
		{
			string line = msgPriv.Message;
			string strIP = DecodeIP(line.Split(' ')[3]);
			int intPort = int.Parse(line.Split(' ')[4]);
			string trigger = GetRecentTrigger(msgPriv.UserInformation.Nick);

			if(NetworkDCCFServeChatMessage != null)
			{
				NetworkDCCFServeChatMessage(this,new FServeChatMessageEventArgs(msgPriv.UserInformation.Nick,strIP,intPort,serverinfo.Name,trigger));
			}
		}


		/// <summary>
		/// Our own JOIN echo creates the channel, and its users arrive afterwards in names replies.
		/// Another user's JOIN is added as a normal user, and only to a channel we track; the nick
		/// comparison is case-sensitive.
		/// </summary>
		private void ProcessChannelJoinMessage(JOIN join)
		{
			if(join.UserInformation.Nick == strNick)
			{
				Channel newchannel = new Channel(join.Channel,serverinfo.Name);
				channels.Add(newchannel);
				intTotalChannels++;
			}
			else
			{
				Channel ch = channels[join.Channel];

				if(ch != null)
				{
					ch.Users.Add(new User(join.UserInformation.Nick,User.UserMode.NORMAL,join.Channel));
					intTotalUsers++;
				}
			}
		}

		private void ProcessNamesListMessage(RPL_NAMREPLY name)
		{
			Channel currentChannel = channels[name.Channel];

			if(currentChannel != null)
			{
				foreach(string member in name.Members)
				{
					intTotalUsers++;

					if(member.StartsWith("@"))
					{
						string nick = member.Replace("@","");
						User u = new User(nick,User.UserMode.OP,name.Channel);
						currentChannel.Users.Add(u);
					}
					else
					{
						if(member.StartsWith("+"))
						{
							string nick = member.Replace("+","");
							User u = new User(nick,User.UserMode.VOICE,name.Channel);
							currentChannel.Users.Add(u);
						}
						else
						{
							User u = new User(member,User.UserMode.NORMAL,name.Channel);
							currentChannel.Users.Add(u);
						}
					}
				}		
			}
		}


		
		/// <summary>
		/// Get a specified trigger from a spefied trigger which is send on the network to a requested nick and channel.
		/// </summary>
		/// <param name="strTrigger">The trigger to get.</param>
		/// <param name="strNick">The nick to send the trigger to.</param>
		/// <param name="strChannel">The channel to send the trigger to.</param>
		/// <returns>A string containing the actual trigger to send.</returns>
		public string GetTrigger(string strTrigger,string strNick,string strChannel)
		{
			// The trigger "/ctcp bot !list" with nick "bot" loses "/ctcp" and every occurrence of
			// "bot", leaving "!list", which is sent to bot wrapped in \x01 CTCP markers. Any other
			// trigger, such as "!list" with channel "#c", becomes "PRIVMSG #c :!list".
			string strCommand = "";

			if(strTrigger.IndexOf("/ctcp") != -1)
			{
				strTrigger = strTrigger.Replace("/ctcp","").Trim();
				strTrigger = strTrigger.Replace(strNick,"").Trim();

				strCommand = "PRIVMSG " + strNick + " :" +  '\x0001' + strTrigger + '\x0001';
			}
			else
			{
				strCommand = "PRIVMSG " + strChannel + " :" + strTrigger;
			}

			return strCommand;
		}


		/// <summary>
		/// Removes the file from the queue by the specified nick
		/// </summary>
		/// <param name="nick">The nick of the person to remove the file from.</param>
		/// <returns>True on success otherwise false.</returns>
		public bool RemoveQueue(string nick)
		{
			// True means only that the request was sent while connected, not that the bot removed
			// anything.
			bool success = false;

			if(this.Socket.Connected)
			{
				string strCommand = "PRIVMSG " + nick + " :xdcc remove";
				this.SendText(strCommand);
				success = true;
			}

			return success;
		}

		
		/// <summary>
		/// Send a request to the specified nick to recieve the specified pack.
		/// </summary>
		/// <param name="nick">The nick to request the pack from</param>
		/// <param name="pack">The pack number</param>
		/// <returns>True on success, otherwise false</returns>
		public bool RequestPack(string nick,int pack)
		{
			bool success = false;

			if(this.Socket.Connected)
			{
				// Sends a CTCP request: pack 5 gives XDCC SEND #5 between \x01 markers.
				string strCommand = "PRIVMSG " + nick + " :" + '\x0001' + "XDCC SEND #" + pack + '\x0001';
				this.SendText(strCommand);
				success = true;
			}

			return success;
		}

		/// <summary>
		/// Triggers a FServe with the given parameters.
		/// </summary>
		/// <param name="strTrigger">The trigger.</param>
		/// <param name="strNick">The nick of the active user.</param>
		/// <param name="strChannel">The channel the nick is in.</param>
		public void TriggerFServe(string strTrigger,string strNick,string strChannel)
		{
			string strCommand = GetTrigger(strTrigger,strNick,strChannel);

			bool boolFound = false;

			// Keeps at most one entry per nick and replaces its stored command when it changes, so
			// GetRecentTrigger returns the latest trigger sent to that nick.
			for(int i = 0; i < arrRecentTriggerMessages.Count; i++)
			{
				RECENT_TRIGGERS triggers = (RECENT_TRIGGERS)arrRecentTriggerMessages[i];

				if(triggers.Nick == strNick)
				{
					boolFound = true;
					
					if(triggers.TriggerMessage != strCommand)
					{
						triggers.TriggerMessage = strCommand;
						// The struct taken from the list is a copy, so the change must be written
						// back.
						arrRecentTriggerMessages[i] = triggers;
					}
					break;
				}
			}

			if(boolFound == false)
			{
				this.arrRecentTriggerMessages.Add(new RECENT_TRIGGERS(strNick,strCommand));
			}

			// Sent without checking whether the socket is connected.
			SendText(strCommand);
		}

		/// <summary>
		/// Recent triggers send to the servers
		/// </summary>
		/// <param name="strNick">The nick for which the trigger was sent.</param>
		/// <returns>The last trigger sent to the nick, or null.</returns>
		private string GetRecentTrigger(string strNick)
		{
			string strMessage = null;

			// The loop does not stop at a match, so with duplicates the last entry would win;
			// TriggerFServe keeps each nick to one entry.
			foreach(RECENT_TRIGGERS rt in arrRecentTriggerMessages)
			{
				if(rt.Nick == strNick)
				{
					strMessage = rt.TriggerMessage;
				}
			}

			return strMessage;
		}

		/// <summary>
		/// Sends a text to the server.
		/// </summary>
		/// <param name="strText">The text to send to the server.</param>
		public void SendText(string strText)
		{
			// The mode change is undone at the end: RECEIVEMODE goes back to RECEIVEMODE, and
			// every other status, CONNECTED and DISCONNECTING included, ends as IDLE.
			if(networkstatus == NETWORK_STATUS.RECEIVEMODE)
			{
				networkstatus = NETWORK_STATUS.SENDANDRECEIVEMODE;
			}
			else
			{
				networkstatus = NETWORK_STATUS.SENDMODE;
			}
            	
			// CRLF is appended only when it is missing, so callers may pass either form.
			if(strText.EndsWith(Crlf))
			{
				sckNetwork.SendText(strText);
			}
			else
			{
				sckNetwork.SendText(strText + Crlf);
			}

			// The count uses strText as passed: "NICK bob" adds 8, even though the appended CRLF
			// makes it 10 bytes on the wire.
			byte[] bytesSent = System.Text.Encoding.ASCII.GetBytes(strText);
			lBytesSent = bytesSent.LongLength;
			lTotalBytesSent += bytesSent.LongLength;

			if(BytesStatusChange != null)
			{
				BytesStatusChange(this,new EventArgs());
			}

			lBytesSent = 0;

			if(networkstatus == NETWORK_STATUS.SENDANDRECEIVEMODE)
			{
				networkstatus = NETWORK_STATUS.RECEIVEMODE;
			}
			else
			{
				networkstatus = NETWORK_STATUS.IDLE;
			}
		}

		/// <summary>
		/// Socket errors are forwarded unchanged; reconnects are driven by the close event and the
		/// monitor, not by this handler.
		/// </summary>
		private void sckNetwork_Error(object sender, ClientSocket.ErrorEventArgs e)
		{
			if(NetworkErrorOccured != null)
			{
				NetworkErrorOccured(this,new NetworkErrorEventArgs(serverinfo.Name,serverinfo.Port,e.Error));
			}
		}

		#endregion		

		/// <summary>
		/// ":nick!u@h PRIVMSG #c :hi" gives PRIVMSG, ":server NOTICE AUTH :text" gives NOTICE AUTH,
		/// and an unprefixed "PING :123" gives the text before the first colon, PING. A prefixed
		/// line whose second word is NOTICE but which has no third word throws at strSplit[2], and
		/// the caller drops it.
		/// </summary>
		private string GetLineCommand(string line)
		{
			string command ;

			//Get rid of the line identifier

			if(line.StartsWith(":"))
			{
				line = line.Remove(0,1);

				string[] strSplit = line.Split(' ');

				if(strSplit.Length > 1)
				{
					if(strSplit[1] == "NOTICE" && strSplit[2] == "AUTH")
					{
						command = "NOTICE AUTH";
					}
					else
					{
						command = strSplit[1];
					}
				}
				else
				{
					command = strSplit[0];
				}
			}
			else
			{
				string[] split = line.Split(':');
				command = split[0].Trim();
			}

			return command;
		}



		/// <summary>
		/// Split returns at least one element, so every line, including an empty one, passes this
		/// check.
		/// </summary>
		private bool HasCommand(string line)
		{
			bool hasCommand = false;

			string tempLine = line.Trim();


			string[] split = tempLine.Split(' ');

			if(split.Length > 0)
			{
				hasCommand = true;
			}

			return hasCommand;
		}


		/// <summary>
		/// Turns a DCC address given as one decimal number into dotted form by taking the quotients
		/// for 2^24, 2^16 and 2^8 in turn. 16909060 gives 1, then 2, 3 and a remainder of 4, so
		/// 1.2.3.4. Parentheses are removed first, and a non-numeric value throws.
		/// </summary>
		private string DecodeIP(string ip)
		{
			ip = ip.Replace("(","");
			ip = ip.Replace(")","");

			long decIP = long.Parse(ip);		
			long temp;
			
			long first = decIP / 16777216;
			temp = decIP - (first * 16777216);
			
			long second = temp / 65536;
			temp -= second * 65536;

			long third = temp / 256;
			temp -= third * 256;

			long fourth = temp;

			return first + "." + second + "." + third + "." + fourth;

		}

		/// <summary>
		/// Gets a value indicating if a specifed nick a person on any of the channels.
		/// </summary>
		/// <param name="nick">The nick to check.</param>
		/// <returns>True if so, actherwise false.</returns>
		public bool CheckIfUserIsOnline(string nick)
		{
			// Sees only users in channels we have joined, and compares nicks without regard to
			// case.
			foreach(Channel c in this.channels)
			{
				for(int i = 0; i < c.Users.Count; i++)
				{
					if(c.Users[i].Nick.ToLower() == nick.ToLower())
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Sends a WHOIS message to the specified nick.
		/// </summary>
		/// <param name="nick">The nick to send WHOIS message to.</param>
		public void WhoIs(string nick)
		{
			// Replies arrive through sckNetwork_DataArrival, where 317, 318 and 319 raise the
			// WHOIS events.
			SendText("WHOIS " + nick);
		}

		/// <summary>
		/// Runs on a thread-pool thread once a second. While the socket is connected it adds one
		/// second; the first tick after the socket drops zeroes the count and stops the timer until
		/// the next successful connect.
		/// </summary>
		private void tmrDuration_Elapsed(object sender, ElapsedEventArgs e)
		{
			if(this.sckNetwork.Connected)
			{
				lDuration++;

				if(DurationTick != null)
				{
					DurationTick(this,new EventArgs());
				}
			}
			else
			{
				lDuration = 0;
				tmrDuration.Stop();
			}
		}

		/// <summary>
		/// Returns a string representing the current connection duration.
		/// </summary>
		/// <returns>A string representing the current connection duration.</returns>
		public string GetDuration()
		{
			// Whole days are dropped: 90061 seconds leave 3661 after the modulo, which formats as
			// 01:01:01.
			int nSecondsLikeHMS = 0;

			nSecondsLikeHMS = (int)(lDuration % (60 * 60 * 24));
			int hh = nSecondsLikeHMS / (60 * 60);
			nSecondsLikeHMS %= (60 * 60);
			int mm = nSecondsLikeHMS / 60; 
			nSecondsLikeHMS %= 60; 
			int ss = nSecondsLikeHMS; 

			string strHH = hh.ToString("00");
			string strMM = mm.ToString("00");
			string strSS = ss.ToString("00");

			return strHH + ":" + strMM + ":" + strSS;
		}

		/// <summary>
		/// Gets the current traffic.
		/// </summary>
		/// <param name="totalrec">Total number of bytes received.</param>
		/// <param name="currentrec">The current number of bytes received.</param>
		/// <param name="totalsent">Total number of bytes sent.</param>
		/// <param name="currentsent">The current number of bytes sent.</param>
		public void GetBytesStatus(out long totalrec,out long currentrec,out long totalsent,out long currentsent)
		{
			// Outside a BytesStatusChange handler, the current values read 0, because they are
			// cleared right after that event.
			totalsent = lTotalBytesSent;
			totalrec = lTotalBytesReceived;
			currentsent = lBytesSent;
			currentrec = lBytesReceived;
		}

		/// <summary>
		/// Gets the total joined channels.
		/// </summary>
		/// <returns>The total number of joined channels.</returns>
		public int GetTotalJoinedChannels()
		{
			// Counts our own JOIN and PART echoes; NetworkConnect resets it, a disconnect does
			// not.
			return intTotalChannels;
		}

		/// <summary>
		/// Fires once per interval because AutoReset is false. Each call to NetworkConnect restarts
		/// it, so failed attempts repeat every intReconnectInterval ms (60000 by default). On the
		/// 30th elapse in a row, NetworkReconnectTimedout is raised and no further attempt is made.
		/// Connect and each successful connect reset the count.
		/// </summary>
		private void tmrMonitor_Elapsed(object sender, ElapsedEventArgs e)
		{
			// NetworkReconnecting is raised on every elapse, including the last one that ends in a
			// timeout.
			if(NetworkReconnecting != null)
			{
				NetworkReconnecting(this,new NetworkEventArgs(serverinfo.Name,serverinfo.Host,serverinfo.Port));
			}

			networkstatus = NETWORK_STATUS.RECONNECTING;

			// When MAX_RETRIES is reached, the status stays RECONNECTING until Connect is called.
			// Otherwise NetworkConnect runs on this timer thread and re-arms the monitor for the
			// next attempt.
			intRetryCount++;

			if(intRetryCount == MAX_RETRIES)
			{
				if(NetworkReconnectTimedout != null)
				{
					NetworkReconnectTimedout(this,new EventArgs());
				}
			}
			else
			{
				this.NetworkConnect();
			}
		}
	}
}
