/*
 * Turns single raw IRC lines into typed message objects. Each static method of ServerResponses
 * strips one leading colon and one trailing carriage return (Ping strips neither), cuts the text
 * at spaces and colons, and hands the pieces to the matching class's constructor. Those classes
 * only store what they are given, often grouping the first three tokens into a ServerInformation
 * and a sender prefix into a UserInformation, and many keep the untouched input line. The
 * numeric-reply parsers leave missing fields as empty strings, while Ping, Part, Join, ReplyTopic,
 * PrivateMessage and Notice index tokens directly and can throw on too-short lines.
 */
using System;

namespace NetworkHandler
{
	#region "Public Server Messages"

	#region "/AWAY"

	public class RPL_AWAY
	{

		public RPL_AWAY()
		{

		}
	}

	#endregion

	#region "/WHOIS-USER"

	/// <summary>
	/// Holds a WHOIS user reply as ReplyWhoIsUser builds it. The first three tokens go into a
	/// ServerInformation, the nick, username and host go into a UserInformation, and the trailing
	/// text after the colon becomes the real name.
	/// </summary>
	public class RPL_WHOISUSER
	{
		private ServerInformation serverInfo;
		private UserInformation userInfo;
		private string strRealName;
		private string strLine;

		public ServerInformation ServerInformation
		{
			get { return serverInfo; }
		}

		public UserInformation UserInformation
		{
			get { return userInfo; }
		}

		public string RealName
		{
			get { return strRealName; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public RPL_WHOISUSER(string server, string command, string recipient, string nick, string username, string host, string realname, string line)
		{
			serverInfo = new ServerInformation(server, command, recipient);
			// Here UserInformation gets the nick, username and host as three separate strings,
			// unlike the one-string constructor used for sender prefixes elsewhere in this file.
			userInfo = new UserInformation(nick,username,host);
			strRealName = realname;
			strLine = line;
		}
	}

	#endregion

	#region "/WHOIS-SERVER"

	public class RPL_WHOISSERVER
	{
		private ServerInformation serverInfo;
		private string strNick;
		private string strServer;
		private string strServerInfo;
		private string strLine;

		public ServerInformation ServerInformation
		{
			get { return serverInfo; }
		}

		public string Nick
		{
			get { return strNick; }
		}

		public string Server
		{
			get { return strServer; }
		}

		public string ServerInfo
		{
			get { return strServerInfo; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public RPL_WHOISSERVER(string host, string command, string recipient, string nick, string server, string serverinfo, string line)
		{
			serverInfo = new ServerInformation(host, command, recipient);
			strServer = server;
			strServerInfo = serverinfo;
			strLine = line;
			strNick = nick;
		}
	}

	#endregion

	#region "/WHOIS-OPERATOR"

	public class RPL_WHOISOPERATOR
	{
		public RPL_WHOISOPERATOR()
		{
		}
	}

	#endregion

	#region "/WHOIS-IDLE"

	public class RPL_WHOISIDLE
	{
		private ServerInformation serverInfo;
		private string strNick;
		private int intSecondsIdle;
		private DateTime dtSignOnTime;

		public ServerInformation ServerInformation
		{
			get { return serverInfo; }
		}

		public string Nick
		{
			get { return strNick; }
		}

		public int SecondsIdle
		{
			get { return intSecondsIdle; }
		}

		public DateTime SignOnTime
		{
			get { return dtSignOnTime; }
		}

		/// <summary>
		/// The 1970 start date has DateTimeKind.Unspecified, which ToLocalTime treats as UTC, so
		/// SignOnTime comes out in the machine's local zone. A sign-on value of 0, which is the
		/// parser's fallback, gives the epoch itself shifted to local time.
		/// </summary>
		public RPL_WHOISIDLE(string server, string command, string recipient, string nick, int secondsidle, long signontime, string message, string line)
		{
			serverInfo = new ServerInformation(server, command, recipient);
			// The sign-on value is a Unix time: seconds since 1970 (UTC).
			dtSignOnTime = new DateTime(1970, 1, 1).AddSeconds(signontime).ToLocalTime();
			strNick = nick;
			intSecondsIdle = secondsidle;
		}
	}

	#endregion

	#region "/WHOIS-END-OF"

	public class RPL_ENDOFWHOIS
	{
		private ServerInformation serverinfo;
		private string strNick;
		private string strMessage;
		private string strLine;

		public ServerInformation ServerInformation
		{
			get { return serverinfo; }
		}

		public string Nick
		{
			get { return strNick; }
		}

		public string Message
		{
			get { return strMessage; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public RPL_ENDOFWHOIS(string server, string command, string recipient, string nick, string message, string line)
		{
			serverinfo = new ServerInformation(server, command, recipient);
			strNick = nick;
			strMessage = message;
			strLine = line;
		}
	}

	#endregion

	#region "/WHOIS-CHANNELS"

	public class RPL_WHOISCHANNELS
	{
		private ServerInformation serverinfo;
		private string[] strChannels;
		private string strNick;
		private string strLine;

		public ServerInformation ServerInformation
		{
			get { return serverinfo; }
		}

		public string[] Channels
		{
			get { return strChannels; }
		}

		public string Nick
		{
			get { return strNick; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public RPL_WHOISCHANNELS(string server, string command, string recipient, string nick, string channelslist, string line)
		{
			serverinfo = new ServerInformation(server, command, recipient);
			strNick = nick;
			strLine = line;
			// Trims, then splits on single spaces, so "@#a #b" gives ["@#a", "#b"]. An empty list
			// gives one empty string, and a double space inside the list yields an empty entry.
			// ReplyWhoIsChannels passes "" rather than null when no list is present, so the Trim
			// call has a string to work on.
			strChannels = channelslist.Trim().Split(' ');
		}
	}

	#endregion

	#endregion

	#region "Private Server Messages"

	#region "ERROR No Such Nick"

	public class ERR_NOSUCHNICK
	{
		private ServerInformation serverinfo;
		private string strMessage;
		private string strNick;
		private string strLine;

		public ServerInformation ServerInformation
		{
			get { return serverinfo; }
		}

		public string Message
		{
			get { return strMessage; }
		}

		public string Nick
		{
			get { return strNick; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public ERR_NOSUCHNICK(string server, string command, string recipient, string nick, string message, string line)
		{
			serverinfo = new ServerInformation(server, command, recipient);
			strNick = nick;
			strLine = line;
			// The message is trimmed again here, on top of the trim in ErrorNoSuchNick, so
			// surrounding spaces never reach Message.
			strMessage = message.Trim();
		}
	}

	#endregion

	#region "ERROR No such server"

	public class ERR_NOSUCHSERVER
	{
		public ERR_NOSUCHSERVER()
		{
		}
	}

	#endregion

	#region "ERROR No Nickname Given"

	public class ERR_NONICKNAMEGIVEN
	{
		public ERR_NONICKNAMEGIVEN()
		{
		}
	}

	#endregion

	#endregion

	#region "WELCOME"

	public class RPL_WELCOME
	{
		private ServerInformation serverinfo;
		private string strMessage;
		private string strLine;

		public ServerInformation ServerInformation
		{
			get { return serverinfo; }
		}

		public string Message
		{
			get { return strMessage; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public RPL_WELCOME(string server, string command, string user, string message)
		{
			serverinfo = new ServerInformation(server, command, user);
			strMessage = message;
			// Line is rebuilt from the parts joined by single spaces instead of taken from the
			// wire, so no colon precedes the message. For example, ("srv", "001", "me", "Welcome")
			// gives "srv 001 me Welcome".
			strLine = server + " " + command + " " + user + " " +  message;
		}
	}

	#endregion

	#region "MOTD"

	public class RPL_MOTD
	{
		private ServerInformation serverinfo;
		private string strMessage;
		private string strLine;

		public ServerInformation ServerInformation
		{
			get { return serverinfo; }
		}

		public string Message
		{
			get { return strMessage; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public RPL_MOTD(string server, string command, string user, string message, string line)
		{
			serverinfo = new ServerInformation(server, command, user);
			strMessage = message;
			strLine = line;
		}
	}

	#endregion


	#region "TOPIC"

	public class RPL_TOPIC
	{
		private ServerInformation serverinfo;
		private string strChannel;
		private string strTitle;
		private string strLine;

		public ServerInformation ServerInformation
		{
			get { return serverinfo; }
		}

		public string Channel
		{
			get { return strChannel; }
		}

		public string Title
		{
			get { return strTitle; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public RPL_TOPIC(string server, string command, string user, string channel, string title, string line)
		{
			serverinfo = new ServerInformation(server, command, user);
			strChannel = channel;
			strTitle = title;
			strLine = line;
		}
	}

	#endregion



	#region "TOPIC WHOTIME"

	public class RPL_TOPICWHOTIME
	{
		private ServerInformation serverinfo;
		private string strChannel;
		private UserInformation hostInfo;
		private string strTime;
		private string strLine;

		public ServerInformation ServerInformation
		{
			get { return serverinfo; }
		}

		public string Channel
		{
			get { return strChannel; }
		}

		public UserInformation Host
		{
			get { return hostInfo; }
		}

		public string Time
		{
			get { return strTime; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public RPL_TOPICWHOTIME(string server, string command, string user, string channel, string host, string time, string line)
		{
			serverinfo = new ServerInformation(server, command, user);
			strChannel = channel;
			// The host token goes through the same one-string UserInformation constructor that the
			// NICK, JOIN, PART, PRIVMSG, NOTICE and QUIT sender prefixes use. Time stays the raw
			// token string and is not converted the way RPL_WHOISIDLE converts its sign-on value.
			hostInfo = new UserInformation(host);
			strTime = time;
			strLine = line;

		}
	}

	#endregion


	#region "NAMREPLY"

	public class RPL_NAMREPLY
	{
		private string strServer;
		private string strCommand;
		private string strUser;
		private string strChannel;
		private string strMessage;
		private string[] strMembers;
		private string strLine;

		public string Server
		{
			get { return strServer; }
		}

		public string Command
		{
			get { return strCommand; }
		}

		public string User
		{
			get { return strUser; }
		}

		public string Channel
		{
			get { return strChannel; }
		}

		public string Message
		{
			get { return strMessage; }
		}

		public string[] Members
		{
			get { return strMembers; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public RPL_NAMREPLY(string server, string command, string user, string channel, string message, string line)
		{
			strServer = server;
			strCommand = command;
			strUser = user;
			strChannel = channel;
			strMessage = message;
			// Members splits the raw names text on single spaces and keeps any mode prefixes, so
			// "@op bob" gives ["@op", "bob"]. An empty names string gives one empty entry, not an
			// empty array.
			strMembers = message.Split(' ');
			strLine = line;
		}
	}

	#endregion

	#region "NICK"

	public class NICK
	{
		private string strNewNick;
		private UserInformation userInfo;

		public UserInformation UserInformation
		{
			get { return userInfo; }
		}

		public string NewNick
		{
			get { return strNewNick; }
		}
		

		public NICK(string userinfo, string newnick)
		{
			userInfo = new UserInformation(userinfo);
			strNewNick = newnick;
		}
	}

	#endregion

	#region "PING"

	public class PING
	{
		private string strCommand;
		private string strMessage;
		private string strPingLine;
		private string strPongLine;

		public string Command
		{
			get { return strCommand; }
		}

		public string Message
		{
			get { return strMessage; }
		}

		public string PingLine
		{
			get { return strPingLine; }
		}

		public string PongLine
		{
			get { return strPongLine; }
		}

		public PING(string command, string message, string line)
		{
			strCommand = command;
			strMessage = message;
			strPingLine = line;
			// The reply echoes the ping token after "PONG :", so a Message of "abc" yields "PONG
			// :abc". Whatever Message holds, including a trailing carriage return, is copied as
			// is.
			strPongLine = "PONG :" + message; 
		}

		
	}

	#endregion

	#region "JOIN"

	public class JOIN
	{
		private string strCommand;
		private string strChannel;
		private string strLine;
		private UserInformation userInfo;

		public string Command
		{
			get { return strCommand; }
		}

		public string Channel
		{
			get { return strChannel; }
		}

		public UserInformation UserInformation
		{
			get { return userInfo; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public JOIN(string userinfo, string command, string channel, string line)
		{
			userInfo = new UserInformation(userinfo);
			strCommand = command;
			strChannel = channel;
			strLine = line;
		}
	}

	#endregion

	#region "PrivateMessage"

	public class PRIVMSG
	{
		private string strCommand;
		private string strToUser;
		private string strMessage;
		private string strLine;
		private UserInformation userInfo;

		public UserInformation UserInformation
		{
			get { return userInfo; }
		}

		public string Command
		{
			get { return strCommand; }
		}

		public string To
		{
			get { return strToUser; }
		}

		public string Message
		{
			get { return strMessage; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public PRIVMSG(string userinfo , string command, string toUser, string message, string line)
		{
			userInfo = new UserInformation(userinfo);
			strCommand = command;
			strToUser = toUser;
			strMessage = message;
			strLine = line;
		}
	}

	#endregion

	#region "NOTICE"

	public class NOTICE
	{
		private string strCommand;
		private string strToUser;
		private string strMessage;
		private string strLine;
		private UserInformation userInfo;

		public UserInformation UserInformation
		{
			get { return userInfo; }
		}

		public string Command
		{
			get { return strCommand; }
		}

		public string To
		{
			get { return strToUser; }
		}

		public string Message
		{
			get { return strMessage; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public NOTICE(string userinfo , string command, string toUser, string message, string line)
		{
			userInfo = new UserInformation(userinfo);
			strCommand = command;
			strToUser = toUser;
			strMessage = message;
			strLine = line;
		}
	}

	#endregion

	#region "UNKNOWN"

	public class UNKNOWN
	{
		private string strLine;

		public string Line
		{
			get { return strLine; }
		}

		public UNKNOWN(string message)
		{
			strLine = message;
		}
	}

	#endregion
	
	#region "PART"

	public class PART
	{
		private string strLine;
		private string strChannel;
		private UserInformation userInfo;

		public UserInformation UserInformation
		{
			get { return userInfo; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public string Channel
		{
			get { return strChannel; }
		}

		public PART(string userinfo, string channel, string line)
		{
			userInfo = new UserInformation(userinfo);
			strLine = line;
			strChannel = channel;
		}
	}

	#endregion

	#region "QUIT"

	public class QUIT
	{
		private string strLine;
		private string strMessage;
		private UserInformation userInfo;

		public UserInformation UserInformation
		{
			get { return userInfo; }
		}

		public string Line
		{
			get { return strLine; }
		}

		public string Message
		{
			get { return strMessage; }
		}

		public QUIT(string userinfo, string message, string line)
		{
			userInfo = new UserInformation(userinfo);
			strLine = line;
			strMessage = message;
		}
	}

	#endregion

	/// <summary>
	/// These are stateless static parsers, one per message type. Each assumes the line already is
	/// of its type and reads tokens by position, so the caller must pick the right method for the
	/// command.
	/// </summary>
	public class ServerResponses
	{
		/// <summary>
		/// Parse PING
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all PING information.</returns>
		public static PING Ping(string line)
		{
			// The line is split on every colon, so "PING :abc" gives Command "PING " (with its
			// trailing space) and Message "abc". Only the text up to a second colon becomes
			// Message, and a line with no colon throws on strcut[1]. Neither a leading colon nor a
			// trailing carriage return is removed here, so a "\r" in the input ends up in
			// PongLine.
			string[] strcut = line.Split(':');
			string cmd = strcut[0];
			string message = strcut[1];

			return new PING(cmd, message, line);
		}

		/// <summary>
		/// Parse RPL_WHOISCHANNELS
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all RPL_WHOISCHANNELS information.</returns>
		public static RPL_WHOISCHANNELS ReplyWhoIsChannels(string line)
		{
			string text = line;
			// Dropping the leading colon makes the first remaining colon the one before the
			// trailing parameter. That puts the prefix part in strcut[0] and the trailing text in
			// strcut[1].
			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			// This keeps the carriage return out of whichever field comes last. Only one "\r" is
			// removed; a line ending in "\n" is left unchanged.
			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			// Only the segment between the first and second colon is read, so trailing text that
			// itself holds a colon is cut off at that colon.
			string[] strcut = text.Split(':');

			string server = "";
			string command = "";
			string user = "";
			string nick = "";
			string channelslist = "";

			if(strcut.Length > 1)
			{
				channelslist = strcut[1].Trim();
			}

			// Worked example: ":srv 319 me bob :@#a #b\r" leaves the prefix tokens ["srv", "319",
			// "me", "bob"] and channelslist "@#a #b". That gives nick "bob" and channels ["@#a",
			// "#b"]. With three or fewer prefix tokens, the nick stays "".
			string[] strcut2 = strcut[0].Trim().Split(' ');

			// Each guard but the nick's is one higher than the index it reads; the nick is the last
			// token before the colon.
			if(strcut2.Length > 1)
				server = strcut2[0];

			if(strcut2.Length > 2)
				command = strcut2[1];

			if(strcut2.Length > 3)
				user = strcut2[2];

			if(strcut2.Length > 3)
				nick = strcut2[3];

			return new RPL_WHOISCHANNELS(server, command, user, nick, channelslist, line);
		}

		/// <summary>
		/// Parse RPL_WHOISUSER
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all RPL_WHOISUSER information.</returns>
		public static RPL_WHOISUSER ReplyWhoIsUser(string line)
		{
			string text = line;
			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			string[] strcut = text.Split(':');

			string server = "";
			string command = "";
			string user = "";
			string nick = "";
			string username = "";
			string host = "";
			string realname = "";

			if(strcut.Length > 1)
			{
				// The real name is trimmed, so the spaces around it are dropped while inner spaces
				// stay, as in "Bob B".
				realname = strcut[1].Trim();
			}

			string[] strcut2 = strcut[0].Trim().Split(' ');

			// Given ":srv 311 me bob ~b h * :Bob B", the prefix splits into seven tokens ["srv",
			// "311", "me", "bob", "~b", "h", "*"]. Every guard then passes, host becomes "h", and
			// the "*" at index 6 is read by nothing. With six tokens the host stays "".
			if(strcut2.Length > 1)
				server = strcut2[0];

			if(strcut2.Length > 2)
				command = strcut2[1];

			if(strcut2.Length > 3)
				user = strcut2[2];

			if(strcut2.Length > 4)
				nick = strcut2[3];

			if(strcut2.Length > 5)
				username = strcut2[4];

			if(strcut2.Length > 6)
				host = strcut2[5];

			return new RPL_WHOISUSER(server, command, user, nick, username, host, realname, line);
		}

		/// <summary>
		/// Parse ERROR No Such Nick
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all ERROR No Such Nick information.</returns>
		public static ERR_NOSUCHNICK ErrorNoSuchNick(string line)
		{
			string text = line;
			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			string[] strcut = text.Split(':');

			string server = "";
			string command = "";
			string user = "";
			string nick = "";
			string msg = "";

			if(strcut.Length > 1)
			{
				msg = strcut[1].Trim();
			}

			// For ":srv 401 me bob :No such nick", this gives nick "bob" and message "No such
			// nick". The nick and user guards are both >3, the same as in ReplyWhoIsChannels.
			string[] strcut2 = strcut[0].Trim().Split(' ');

			if(strcut2.Length > 1)
				server = strcut2[0];

			if(strcut2.Length > 2)
				command = strcut2[1];

			if(strcut2.Length > 3)
				user = strcut2[2];

			if(strcut2.Length > 3)
				nick = strcut2[3];


			return new ERR_NOSUCHNICK(server, command, user, nick, msg, line);
		}

		/// <summary>
		/// Parse RPL_ENDOFWHOIS
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all RPL_ENDOFWHOIS information.</returns>
		public static RPL_ENDOFWHOIS ReplyEndOfWhoIs(string line)
		{
			string text = line;
			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			string[] strcut = text.Split(':');

			string server = "";
			string command = "";
			string user = "";
			string nick = "";
			string message = "";

			if(strcut.Length > 1)
			{
				message = strcut[1].Trim();
			}

			// This uses the same layout as ErrorNoSuchNick. ":srv 318 me bob :End of list" gives
			// nick "bob" and message "End of list", and a missing colon leaves the message "".
			string[] strcut2 = strcut[0].Trim().Split(' ');

			if(strcut2.Length > 1)
				server = strcut2[0];

			if(strcut2.Length > 2)
				command = strcut2[1];

			if(strcut2.Length > 3)
				user = strcut2[2];

			if(strcut2.Length > 3)
				nick = strcut2[3];


			return new RPL_ENDOFWHOIS(server, command, user, nick, message, line);
		}

		/// <summary>
		/// Parse RPL_WHOISIDLE
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all RPL_WHOISIDLE information.</returns>
		public static RPL_WHOISIDLE ReplyWhoIsIdle(string line)
		{
			string text = line;
			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			string[] strcut = text.Split(':');

			string server = "";
			string command = "";
			string user = "";
			string nick = "";
			string message = "";
			int idleSeconds = 0;
			long signonTime = 0;

			if(strcut.Length > 1)
			{
				message = strcut[1].Trim();
			}

			// Worked example: ":srv 317 me bob 42 1000 :seconds idle" yields tokens ["srv", "317",
			// "me", "bob", "42", "1000"], so idleSeconds is 42 and signonTime is 1000.
			string[] strcut2 = strcut[0].Trim().Split(' ');

			// Unlike the other WHOIS parsers, each guard here is exactly one more than the index
			// it reads. So three tokens already fill server, command and user.
			if(strcut2.Length > 0)
				server = strcut2[0];

			if(strcut2.Length > 1)
				command = strcut2[1];

			if(strcut2.Length > 2)
				user = strcut2[2];

			if(strcut2.Length > 3)
				nick = strcut2[3];

			// A token that is not a number, or is out of range for int or long, stops parsing at
			// that point. If the idle count fails, both values stay 0; if only the sign-on fails,
			// the idle count is kept.
			try{
				if(strcut2.Length > 4)
					idleSeconds = int.Parse(strcut2[4]);
			
				if(strcut2.Length > 5)
					signonTime = long.Parse(strcut2[5]);

			} 
			catch{}

			return new RPL_WHOISIDLE(server, command, user, nick, idleSeconds, signonTime, message, line);
		}

		/// <summary>
		/// Parse RPL_NAMREPLY
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all RPL_NAMREPLY information.</returns>
		public static RPL_NAMREPLY ReplyName(string line)
		{
			string text = line;
			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			string[] strcut = text.Split(':');

			string server = "";
			string command = "";
			string user = "";
			string channel = "";
			string names = "";

			if(strcut.Length > 1)
			{
				// The names text is trimmed, so a trailing space after the last name does not add
				// an empty member.
				names = strcut[1].Trim();
			}

			// strcut[0] is not trimmed, so the space before the colon leaves an empty last token.
			// For example, ":srv 353 me = #chan :@op bob" splits into ["srv", "353", "me", "=",
			// "#chan", ""], which is six tokens. That is what lets the >5 guard below take "#chan"
			// from index 4, while the token at index 3 is skipped.
			string[] strcut2 = strcut[0].Split(' ');

			if(strcut2.Length > 1)
				server = strcut2[0];

			if(strcut2.Length > 2)
				command = strcut2[1];

			if(strcut2.Length > 3)
				user = strcut2[2];

			if(strcut2.Length > 5)
				channel = strcut2[4];


			return new RPL_NAMREPLY(server, command, user, channel, names, line);
		}

		public static RPL_TOPIC ReplyTopic(string line)
		{
			string text = line;
			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			// With the leading colon removed, the first colon left is where the topic begins.
			int pos1 = text.IndexOf(":", 0);
			if(pos1 != -1)
			{
				// we found the topic
				string prefix = text.Substring(0, pos1);
				string[] strcut2 = prefix.Trim().Split(' ');

				// Four prefix tokens are required; with fewer, reading strcut2[3] throws. For
				// example, ":srv 332 me #chan :Hi all" gives channel "#chan" and topic "Hi all".
				string server = strcut2[0];
				string command = strcut2[1];
				string user = strcut2[2];
				string channel = strcut2[3];
				string topic = "";

				// Topic is everything after the first colon, colons included; a one-character
				// topic (length == 1) is dropped and stays empty.
				int length = text.Length - (pos1 + 1);
				if(length > 1)
				{
					topic = text.Substring(pos1 + 1, length);
				}
				

				return new RPL_TOPIC(server, command, user, channel, topic, line);
			}

			// With no colon at all, every field, Line included, comes back empty instead of
			// throwing.
			return new RPL_TOPIC("","","","","","");
		}
		
		public static RPL_TOPICWHOTIME ReplyTopicWhoTime(string line)
		{
			string text = line;
			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			string server = "";
			string command = "";
			string user = "";
			string channel = "";
			string host = "";
			string time = "";

			// There is no colon split here: the whole text is split on spaces, so any token
			// written with a leading colon keeps it. ":srv 333 me #chan bob 1000" gives six
			// tokens, enough for both host and time, which share the >5 guard.
			string[] strcut2 = text.Split(' ');

			if(strcut2.Length > 1)
				server = strcut2[0];

			if(strcut2.Length > 2)
				command = strcut2[1];

			if(strcut2.Length > 3)
				user = strcut2[2];

			if(strcut2.Length > 4)
				channel = strcut2[3];

			if(strcut2.Length > 5)
				host = strcut2[4];

			if(strcut2.Length > 5)
				time = strcut2[5];


			return new RPL_TOPICWHOTIME(server, command, user, channel, host, time, line);
		}

		/// <summary>
		/// Parse PART
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all PART information.</returns>
		public static PART Part(string line)
		{
			string text = line;
			string user = "";
			string channel = "";

			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);


			// ":bob PART #chan :bye" gives user "bob" and channel "#chan". Fewer than three
			// space-separated tokens throws. A channel sent as ":#chan" keeps its colon here,
			// unlike in Join.
			user = text.Split(' ')[0];
			channel = text.Split(' ')[2];

			return new PART(user, channel, line);
		}

		/// <summary>
		/// Parse NICK
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all NICK information.</returns>
		public static NICK Nick(string line)
		{
			string text = line;
			string newnick = "";
			string user = "";

			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);	

			// Everything before the first " :" (after the leading colon is stripped) is the prefix,
			// whose host may hold colons; everything after it is the new nick. Without it both stay
			// empty.
			int pos1 = text.IndexOf(" :");
			if(pos1 != -1)
			{
				string prefix = text.Substring(0, pos1).Trim();
				string[] words = prefix.Split(' ');

				if(words.Length > 0)
					user = words[0];

				// This takes the rest of the line after the two-character separator. In "a NICK
				// :bc", which has length 10, pos1 is 6, so length is 10 - 8 = 2 and newnick is
				// "bc".
				int length = text.Length - (pos1 + 2);
				newnick = text.Substring(pos1 + 2, length);
			}

			return new NICK(user, newnick);
		}

		/// <summary>
		/// Parse QUIT
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all QUIT information.</returns>
		public static QUIT Quit(string line)
		{
			string text = line;
			string message = "";
			string user = "";

			if(text.StartsWith(":"))
				text = text.Remove(0, 1);

			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);	


			int pos1 = text.IndexOf(" :");
			if(pos1 != -1)
			{
				// The sender prefix is the first word before the message.
				user = text.Substring(0, pos1).Trim().Split(' ')[0];

				// ":bob QUIT :Gone" gives user "bob" and message "Gone". A bare "QUIT" with no "
				// :" leaves both empty, just as Nick does.
				int length = text.Length - (pos1 + 2);
				message = text.Substring(pos1 + 2, length);
			}


			return new QUIT(user, message, line);
		}

		/// <summary>
		/// Parse JOIN
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all JOIN information.</returns>
		public static JOIN Join(string line)
		{
			string text = line;

			if(text.StartsWith(":"))
				text = text.Remove(0,1);

			// Remove \r
			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			// Both ":bob JOIN :#chan" and ":bob JOIN #chan" give channel "#chan", and tokens after
			// the third are ignored. Fewer than three space-separated tokens throws on strcut[2].
			string[] strcut = text.Split(' ');
			string strChan = strcut[2].Trim();

			if(strChan.StartsWith(":"))
				strChan = strChan.Remove(0,1);

			string user = strcut[0];
			string command = strcut[1];


			return new JOIN(user, command, strChan, line);
		}

		/// <summary>
		/// Parse PRIVMSG
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all PRIVMSG information.</returns>
		public static PRIVMSG PrivateMessage(string line)
		{
			string prefix = "";
			string[] strCut = null;
			
			string dest = "";
			string user = "";
			string cmd = "";
			string message = "";

			string text = line;

			if(text.StartsWith(":"))
				text = text.Remove(0,1);


			// Remove \r
			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			// The first " :" after the prefix (whose host may hold colons) starts the message body,
			// which may itself contain colons; a prefix without command and target throws.
			int cut = text.IndexOf(" :");
			if(cut != -1)
			{
				prefix = text.Substring(0, cut);
				strCut = prefix.Trim().Split(' ');

				user = strCut[0];
				cmd = strCut[1];
				dest = strCut[2];
				// text.Length - cut - 2 is the rest of the line after the two-character separator.
				// For example, ":bob PRIVMSG #c :hi :)" gives dest "#c" and message "hi :)".
				// Without " :", every field except Line stays empty.
				message = text.Substring(cut + 2, text.Length - cut - 2);
			}

			return new PRIVMSG(user, cmd, dest, message, line);
 		
		}

		/// <summary>
		/// Parse NOTICE
		/// </summary>
		/// <param name="line">The raw text to parse</param>
		/// <returns>An object containing all NOTICE information.</returns>
		public static NOTICE Notice(string line)
		{
			string prefix = "";
			string[] strCut = null;

			string dest = "";
			string user = "";
			string cmd = "";
			string message = "";

			string text = line;

			if(text.StartsWith(":"))
				text = text.Remove(0,1);

			// Remove \r
			if(text.EndsWith("\r"))
				text = text.Remove(text.Length -1, 1);

			// Same layout as PRIVMSG: sender, command and target before the first " :", body
			// after.
			int cut = text.IndexOf(" :");
			if(cut != -1)
			{
				prefix = text.Substring(0, cut);
				strCut = prefix.Trim().Split(' ');

				user = strCut[0];
				cmd = strCut[1];
				dest = strCut[2];
				message = text.Substring(cut + 2, text.Length - cut - 2);
			}

			// When the text holds no " :", the sender, command, target and message all stay empty
			// and only Line carries the input.
			return new NOTICE(user, cmd, dest, message, line);
	
		}
	}
}
