/*
 * Keeps the application's settings in a Settings object. The object is loaded from Settings.xml by
 * SOAP deserialization when the manager is built and written back by SaveSettings. A missing or
 * unreadable file is replaced by the defaults from the Settings constructor, which are saved at
 * once, so a file exists after the first run unless the write fails. Settings itself is a
 * serializable set of properties with no checks. Values set on it persist only once SaveSettings
 * is called.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;

namespace Spider
{
	public class SettingsManager
	{
		/// <summary>
		/// A relative path, so the file is read and written in whatever the current directory is at
		/// that moment.
		/// </summary>
		private const string strSettingsLocation="Settings.xml";

		private Settings settings;

		public Settings Settings
		{
			get
			{
				return this.settings;
			}
		}

		public SettingsManager()
		{
			LoadSettings();
		}

		/// <summary>
		/// A file that fails to deserialize for any reason is overwritten with defaults, so its
		/// earlier contents are lost.
		/// </summary>
		private void LoadSettings()
		{
			if(File.Exists(strSettingsLocation))
			{
				try
				{
					FileStream fs=File.OpenRead(strSettingsLocation);
					SoapFormatter formatter=new SoapFormatter();
					settings=(Settings)formatter.Deserialize(fs);

					fs.Close();
				}
				catch
				{
					settings=new Settings();
					SaveSettings();
				}
			}
			else
			{
				settings=new Settings();
				SaveSettings();
			}
		}

		/// <summary>
		/// File.Create truncates an existing file first. Any error is swallowed, leaving the
		/// settings only in memory.
		/// </summary>
		public void SaveSettings()
		{
			try
			{
				FileStream fs=File.Create(strSettingsLocation);
				SoapFormatter formatter=new SoapFormatter();
				formatter.Serialize(fs,settings);
				fs.Close();
			}
			catch{}
		}
	}	

	/// <summary>
	/// Fields are stored by name, so renaming or removing a field can make an older Settings.xml
	/// fail to load, and LoadSettings then resets everything to defaults.
	/// </summary>
	[Serializable]
	public class Settings
	{
		/// <summary>
		/// Supplies every default, both for a new file and for one that fails to load.
		/// Deserialization does not run this constructor, so a loaded file keeps its saved values.
		/// </summary>
		public Settings()
		{
			// The request timeout starts at 180, three times the 60 used for connection,
			// reconnection and channel joins.
			intRequestTimeout=180;
			intConnectionTimeout=60;
			intReconnectionTimeout=60;
			intChannelJoinTimeout=60;

			bAutoRequestIfBusy=false;
			bAutoRequestIfFail=true;
			bAutoReQueueOnStartUp=true;
			bAutoQueueTransfersFromSameServer=true;
			// Three transfers at once by default. Like every property here, the setter takes any
			// value, zero or negative included.
			intMaxSimultaneousTransfers=3;
			
			whenFileExists=FileExists.Resume;
			bCreateUniqueFileNamesWhenFileExists=true;
			// Built from the working directory at construction time with a backslash separator:
			// run from C:\App, it becomes C:\App\Downloads. A loaded file keeps the folder it
			// saved.
			strDownloadFolder=Directory.GetCurrentDirectory()+"\\Downloads";

			bTryOtherNicks=true;
			bReconnectToNetworkIfDisconnected=true;
			// The network reconnection timeout defaults to 180 and its retry limit to 30.
			intNetworkReconnectionTimeout=180;
			intMaxNetworkReconnectionRetries=30;

			intMaxChannelsToJoin=20;

			bStartWhenWindowsStarts=false;
			bCheckForNewVersionOnStartUp=true;
			bConnectToNetworksOnStartUp=false;
			startSize=StartSize.Maximized;
			bPlaceInTrayWhenMinimized=true;
			// Closing defaults to PlaceInTray rather than Shutdown, alongside
			// PlaceInTrayWhenMinimized being on.
			whenClosed=WhenClosed.PlaceInTray;

			bListenForPacketAdvertisements=true;
			bListenForFileServerAdvertisements=false;
			// Of the three advertisement kinds, only packet advertisements are listened for by
			// default.
			bListenForFTPAdvertisements=false;

			bMonitorClipboardForIRCLinks=true;
			// IRC links in the clipboard are watched and added by default, while XDCC links are
			// neither watched nor acted on (Nothing).
			whenIRCLinksAreCaught=WhenIRCLinksAreCaught.AutomaticallyAdd;

			bMonitorClipboardForXDCCLinks=false;
			whenXDCCLinksAreCaught=WhenXDCCLinksAreCaught.Nothing;
		}

		#region Downloads
		private int intRequestTimeout;

		public int RequestTimeout
		{
			get
			{
				return this.intRequestTimeout;
			}
			set
			{
				intRequestTimeout=value;
			}
		}

		private int intReconnectionTimeout;

		public int ReconnectionTimeout
		{
			get
			{
				return this.intReconnectionTimeout;
			}
			set
			{
				intReconnectionTimeout=value;
			}
		}

		private int intConnectionTimeout;

		public int ConnectionTimeout
		{
			get
			{
				return this.intConnectionTimeout;
			}
			set
			{
				intConnectionTimeout=value;
			}
		}

		private int intChannelJoinTimeout;

		public int ChannelJoinTimeout
		{
			get
			{
				return this.intChannelJoinTimeout;
			}
			set
			{
				intChannelJoinTimeout=value;
			}
		}

		private string strDownloadFolder;

		public string DownloadFolder
		{
			get
			{
				return this.strDownloadFolder;
			}
			set
			{
				strDownloadFolder=value;
			}
		}

		private bool bAutoRequestIfBusy;

		public bool AutoRequestIfBusy
		{
			get
			{
				return this.bAutoRequestIfBusy;
			}
			set
			{
				bAutoRequestIfBusy=value;
			}
		}

		private bool bAutoRequestIfFail;

		public bool AutoRequestIfFail
		{
			get
			{
				return this.bAutoRequestIfFail;
			}
			set
			{
				bAutoRequestIfFail=value;
			}
		}

		private bool bAutoReQueueOnStartUp;

		public bool AutoReQueueOnStartUp
		{
			get
			{
				return this.bAutoReQueueOnStartUp;
			}
			set
			{
				bAutoReQueueOnStartUp=value;
			}
		}

		private bool bAutoQueueTransfersFromSameServer;

		public bool AutoQueueTransfersFromSameServer
		{
			get
			{
				return this.bAutoQueueTransfersFromSameServer;
			}
			set
			{
				bAutoQueueTransfersFromSameServer=value;
			}
		}

		private int intMaxSimultaneousTransfers;

		public int MaxSimultaneousTransfers
		{
			get
			{
				return this.intMaxSimultaneousTransfers;
			}
			set
			{
				intMaxSimultaneousTransfers=value;
			}
		}
		#endregion

		#region EXISTS
		/// <summary>
		/// Defaults to Resume. CreateUniqueFileNamesWhenFileExists is a separate flag, on by
		/// default.
		/// </summary>
		private FileExists whenFileExists;

		public FileExists WhenFileExists
		{
			get
			{
				return this.whenFileExists;
			}
			set
			{
				whenFileExists=value;
			}
		}

		/// <summary>
		/// Member order sets the numeric values: Resume is 0, Overwrite 1, Prompt 2.
		/// </summary>
		public enum FileExists
		{
			Resume,
			Overwrite,
			Prompt
		}

		private bool bCreateUniqueFileNamesWhenFileExists;

		public bool CreateUniqueFileNamesWhenFileExists
		{
			get
			{
				return this.bCreateUniqueFileNamesWhenFileExists;
			}
			set
			{
				bCreateUniqueFileNamesWhenFileExists=value;
			}
		}
		#endregion

		#region NetWork
		private bool bTryOtherNicks;

		public bool TryOtherNicks
		{
			get
			{
				return this.bTryOtherNicks;
			}
			set
			{
				bTryOtherNicks=value;
			}
		}

		private bool bReconnectToNetworkIfDisconnected;

		public bool ReconnectToNetworkIfDisconnected
		{
			get
			{
				return this.bReconnectToNetworkIfDisconnected;
			}
			set
			{
				bReconnectToNetworkIfDisconnected=value;
			}
		}

		private int intNetworkReconnectionTimeout;

		public int NetworkReconnectionTimeout
		{
			get
			{
				return this.intNetworkReconnectionTimeout;
			}
			set
			{
				intNetworkReconnectionTimeout=value;
			}
		}

		private int intMaxNetworkReconnectionRetries;

		public int MaxNetworkReconnectionRetries
		{
			get
			{
				return this.intMaxNetworkReconnectionRetries;
			}
			set
			{
				intMaxNetworkReconnectionRetries=value;
			}
		}

		private int intMaxChannelsToJoin;

		public int MaxChannelsToJoin
		{
			get
			{
				return this.intMaxChannelsToJoin;
			}
			set
			{
				intMaxChannelsToJoin=value;
			}
		}

		private bool bConnectToNetworksOnStartUp;

		public bool ConnectToNetworksOnStartUp
		{
			get
			{
				return this.bConnectToNetworksOnStartUp;
			}
			set
			{
				bConnectToNetworksOnStartUp=value;
			}
		}

		#endregion

		#region Cleanup

		private WhenClosed whenClosed;

		/// <summary>
		/// The property name OnClose differs from its field and enum names; serialization stores
		/// the field, whenClosed.
		/// </summary>
		public WhenClosed OnClose
		{
			get
			{
				return this.whenClosed;
			}
			set
			{
				whenClosed=value;
			}
		}

		public enum WhenClosed
		{
			Shutdown,
			PlaceInTray
		}
		#endregion

		#region General Preferences

		private bool bStartWhenWindowsStarts;

		public bool StartWhenWindowsStarts
		{
			get
			{
				return this.bStartWhenWindowsStarts;
			}
			set
			{
				bStartWhenWindowsStarts=value;
			}
		}

		private bool bCheckForNewVersionOnStartUp;

		public bool CheckForNewVersionOnStartUp
		{
			get
			{
				return this.bCheckForNewVersionOnStartUp;
			}
			set
			{
				bCheckForNewVersionOnStartUp=value;
			}
		}

		private StartSize startSize;

		public StartSize StartUpSize
		{
			get
			{
				return this.startSize;
			}
			set
			{
				startSize=value;
			}
		}

		/// <summary>
		/// Minimized is 0, Maximized 1, Normal 2; the constructor picks Maximized.
		/// </summary>
		public enum StartSize
		{
			Minimized,
			Maximized,
			Normal
		}

		private bool bPlaceInTrayWhenMinimized;

		public bool PlaceInTrayWhenMinimized
		{
			get
			{
				return this.bPlaceInTrayWhenMinimized;
			}
			set
			{
				bPlaceInTrayWhenMinimized=value;
			}
		}

		#endregion

		#region Advertisments

		private bool bListenForPacketAdvertisements;

		public bool ListenForPacketAdvertisements
		{
			get
			{
				return this.bListenForPacketAdvertisements;
			}
			set
			{
				bListenForPacketAdvertisements=value;
			}
		}

		private bool bListenForFileServerAdvertisements;

		public bool ListenForFileServerAdvertisements
		{
			get
			{
				return this.bListenForFileServerAdvertisements;
			}
			set
			{
				bListenForFileServerAdvertisements=value;
			}
		}

		private bool bListenForFTPAdvertisements;

		public bool ListenForFTPAdvertisements
		{
			get
			{
				return this.bListenForFTPAdvertisements;
			}
			set
			{
				bListenForFTPAdvertisements=value;
			}
		}
		#endregion

		#region IRCLinks
		private bool bMonitorClipboardForIRCLinks;

		public bool MonitorClipboardForIRCLinks
		{
			get
			{
				return this.bMonitorClipboardForIRCLinks;
			}
			set
			{
				bMonitorClipboardForIRCLinks=value;
			}
		}

		private WhenIRCLinksAreCaught whenIRCLinksAreCaught;

		public WhenIRCLinksAreCaught WhenIrcLinksAreCaught
		{
			get
			{
				return this.whenIRCLinksAreCaught;
			}
			set
			{
				whenIRCLinksAreCaught=value;
			}
		}

		/// <summary>
		/// Its members match the XDCC enum below one for one, but the two are separate types, so
		/// values don't convert between them without a cast.
		/// </summary>
		public enum WhenIRCLinksAreCaught
		{
			AddAndConnect,
			AutomaticallyAdd,
			Prompt,
			Nothing
		}
		#endregion

		#region XDCCLinks
		private bool bMonitorClipboardForXDCCLinks;

		public bool MonitorClipboardForXDCCLinks
		{
			get
			{
				return this.bMonitorClipboardForXDCCLinks;
			}
			set
			{
				bMonitorClipboardForXDCCLinks=value;
			}
		}

		private WhenXDCCLinksAreCaught whenXDCCLinksAreCaught;

		public WhenXDCCLinksAreCaught WhenXdccLinksAreCaught
		{
			get
			{
				return this.whenXDCCLinksAreCaught;
			}
			set
			{
				whenXDCCLinksAreCaught=value;
			}
		}

		public enum WhenXDCCLinksAreCaught
		{
			AddAndConnect,
			AutomaticallyAdd,
			Prompt,
			Nothing
		}
		#endregion
	}
}
