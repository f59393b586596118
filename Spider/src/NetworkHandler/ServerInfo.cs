using System;
using System.Collections;

namespace NetworkHandler
{

	/// <summary>
	/// Summary description for ServerInfo.
	/// </summary>
	public class ServerInfo
	{

		protected string strName;
		protected string strHost;
		/// <summary>
		/// Never null after either constructor, but the public setter can replace it with null.
		/// </summary>
		protected ChannelCollection channels;
		protected int intPort;
		protected bool bAutoConnect;


		#region "Properties"

		public bool AutoConnect
		{
			get { return bAutoConnect; }
			set { bAutoConnect = value; }
		}

		public string Host
		{
			get { return strHost; }
			set { strHost = value; }
		}


		public string Name
		{
			get { return strName; }
			set { strName = value; }
		}

		public int Port
		{
			get { return intPort; }
			set { intPort = value; }
		}

		public ChannelCollection Channels
		{
			get { return channels; }
			set { channels = value; }
		}

		#endregion


		/// <summary>
		/// Class used to hold a Server
		/// </summary>
		/// <param name="name">Fiendly name</param>
		/// <param name="host">IP of the server</param>
		/// <param name="port">The port the server uses</param>
		/// <param name="autoconnect">If you want to auto connect to this server</param>
		public ServerInfo(string name, string host, int port, bool autoconnect)
		{
			strName = name;
			strHost = host;
			intPort = port;
			bAutoConnect = autoconnect;
			channels = new ChannelCollection();
		}

		/// <summary>
		/// Class used for loading servers.
		/// </summary>
		public ServerInfo()
		{
			strName = "";
			strHost = "";
			intPort = 0;
			bAutoConnect = false;
			channels = new ChannelCollection();
		}

		#region "Channel Collection"
		/// <summary>
		/// Class to hold all the users channels
		/// </summary>
		public class ChannelCollection : IEnumerable
		{
			protected ArrayList channels;

			public ChannelCollection()
			{
				channels = new ArrayList();
			}

			/// <summary>
			/// Get the total numer of channels in the collection
			/// </summary>
			public int Count
			{
				get { return channels.Count; }
			}

			/// <summary>
			/// Add a channel to the collection
			/// </summary>
			/// <param name="cinfo">A ChannelInfo object</param>
			public void Add(ChannelInfo cinfo)
			{
				channels.Add(cinfo);
				if(OnChannelAdded != null)
				{
					//Raise Envet
					OnChannelAdded(cinfo);
				}
			}

			/// <summary>
			/// Remove a channel from the collection
			/// </summary>
			/// <param name="cinfo">A ChannelInfo object</param>
			public void Remove(ChannelInfo cinfo)
			{
				// Raised even if the channel was not in the list.
				channels.Remove(cinfo);
				if(OnChannelRemoved != null)
				{
					//raise event
					OnChannelRemoved(cinfo);
				}
			}

			/// <summary>
			/// Get a ChannelInfo object by numerical index
			/// </summary>
			public ChannelInfo this[int index]
			{
				get
				{
					// A negative index is not caught here and throws from ArrayList; only indexes
					// past the end return null.
					if(index < channels.Count)
						return (ChannelInfo)channels[index];
					else
						return null;
				}
			}

			/// <summary>
			/// Get a channel info object by channel name.
			/// </summary>
			public ChannelInfo this[string channel]
			{
				get
				{
					// Exact, case-sensitive match on Channel; the first match wins if names
					// repeat, and null means not found.
					foreach(ChannelInfo cinfo in channels)
					{
						if(cinfo.Channel == channel)
							return cinfo;
					}

					return null;
				}
			}

			/// <summary>
			/// Removes a channel info from a given index
			/// </summary>
			/// <param name="index">An integer index value.</param>
			public void RemoveAt(int index)
			{
				// Reads before removing so the removed item can be passed to the event; an invalid
				// index throws before anything changes.
				ChannelInfo cinfo = (ChannelInfo)channels[index];
				channels.RemoveAt(index);
				if(OnChannelRemoved != null)
				{
					//raise event
					OnChannelRemoved(cinfo);
				}
			}

			/// <summary>
			/// This gets a C# enumerator
			/// </summary>
			/// <returns></returns>
			public IEnumerator GetEnumerator()
			{
				return channels.GetEnumerator();
			}


			#region "Events"

			public event ChannelEventHandler OnChannelAdded;
			public event ChannelEventHandler OnChannelRemoved;
			#endregion
		}
		#endregion

		#region "Channel Delegates"
		public delegate void ChannelEventHandler(ChannelInfo cinfo);
		#endregion
	}
}
