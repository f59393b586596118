using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace NetworkHandler
{
 /// <summary>
 /// ServerList is the collection of servers we have conencted to
 /// </summary>
 public class ServerList : IEnumerable
 {

  // Store the ServerInfo objects in an ArrayList
  protected ArrayList servers;


  #region Properties
  public int Count
  {
   get { return servers.Count; }
  }
  /// <summary>
  /// Return a specific server by index id
  /// </summary>
  public ServerInfo this[int index]
  {
   get 
   {
    return servers[index] as ServerInfo;
   }
  }
  /// <summary>
  /// Matches Host exactly and case-sensitively, returning the first match or null when none
  /// matches.
  /// </summary>
  public ServerInfo this[string host]
  {
   get 
   {
			foreach(ServerInfo server in servers)
				if(server.Host == host)
					return server;
			return null;
   }
  }
  #endregion

  #region Delegates
  // Define our delegates and events
  public delegate void ServerEventHandler( ServerInfo serverinfo );

  private ServerEventHandler serverAdded;
  private ServerEventHandler serverRemoved;

  public event ServerEventHandler OnServerAdded
  {
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   add{ serverAdded = (ServerEventHandler) Delegate.Combine(serverAdded,value);}
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   remove{ serverAdded = (ServerEventHandler) Delegate.Remove(serverAdded,value);}
  }

  public event ServerEventHandler OnServerRemoved
  {
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   add{ serverRemoved = (ServerEventHandler) Delegate.Combine(serverRemoved,value);}
   [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
   remove{ serverRemoved = (ServerEventHandler) Delegate.Remove(serverRemoved,value);}
  }
  #endregion
  
  public ServerList()
  {
   servers = new ArrayList();
  }
  /// <summary>
  /// Matches on Name, not Host, returning the first match or null.
  /// </summary>
  public ServerInfo GetServerInfoByNetwork(string network)
		{
			foreach(ServerInfo server in servers)
				if( server.Name == network )
					return server;
			return null;
		}
		public void Add(ServerInfo server)
		{
			// Add the server to the list
			servers.Add(server);
			// Fire the events
			if(serverAdded != null)
				serverAdded(server);
		}

		/// <summary>
		/// ArrayList.Remove does nothing when the server is absent, but the removed event still
		/// fires.
		/// </summary>
		public void Remove(ServerInfo server)
		{
			// remove the server from the list
			servers.Remove(server);
			// fire the events
			if(serverRemoved != null)
				serverRemoved(server);
		}

		/// <summary>
		/// The entry is read before removal so the removed event gets it; a bad index throws before
		/// anything changes.
		/// </summary>
		public void RemoveAt(int index)
		{
			ServerInfo si = (ServerInfo) servers[index];
			servers.RemoveAt( index );

			if(serverRemoved != null)
				serverRemoved(si);			
		}

  // Location of the Networks File
  private string strNetworksLocation = "networks.xml";
  private string strNetworksSchemaResource = "Spider.Components.NetworkHandler.Networks.xsd";
  /// <summary>
  /// Appends to the current list without clearing it, so calling this twice duplicates every
  /// server. Any failure is swallowed: a network whose row cannot be read is skipped, and a
  /// file that cannot be read keeps the servers added up to that point.
  /// </summary>
  public void LoadServersList()
  {
   // Load the list of known servers from the networks.xml file
    try
   {
    // read the file
    Stream iostream = this.GetType().Assembly.GetManifestResourceStream(strNetworksSchemaResource);
    if(iostream != null)
    {
     // load the schema first
     DataSet ds = new DataSet();
     // The schema must load before the data so columns get typed and the int and bool casts below
     // succeed.
     ds.ReadXmlSchema( iostream );
     iostream.Close();

     if(File.Exists(strNetworksLocation))
     {
      ds.ReadXml(strNetworksLocation);

      // Loop through the networks first...
      foreach(DataRow dr in ds.Tables[0].Rows)
      {
       try
       {
        // A missing value comes back as DBNull and makes the cast throw; that network is skipped
        // and the rest still load.
        int nid = (int) dr["NetworkInfo_Id"];
        string host = (string) dr["Host"];
        string network = (string) dr["Network"];
        bool autoconnect = (bool) dr["AutoConnect"];
        int port = (int) dr["Port"];

        ServerInfo si = new ServerInfo( network, host, port, autoconnect );
        // Loop through the channels
        foreach(DataRow drC in ds.Tables[1].Rows)
         {
          int cid = (int) drC["NetworkInfo_Id"];
          // Channel rows are expected sorted by NetworkInfo_Id, as SaveServersList writes them; a
          // row for this network placed after a higher id is never reached.
          if(cid == nid)
          {
           // add a new channel
           string chan = (string) drC["Channel"];
           string key = (string) drC["Key"];
           bool autojoin = (bool) drC["AutoJoin"];
           ChannelInfo ci = new ChannelInfo( chan, key, autojoin );
           si.Channels.Add(ci);

          }else if( cid > nid )
           break;
         }
        Add(si);
       }
       catch{}
      }
     }
    }
   }catch{}
  }

  /// <summary>
  /// Writes one server straight into the file; the in-memory list is left unchanged. Returns
  /// false when the file could not be read or written.
  /// </summary>
  public bool AddServerInfo(ServerInfo sinfo)
  {
   // Load the list of known servers from the networks.xml file
    try
   {
    // read the file
    Stream iostream = typeof(ServerList).Assembly.GetManifestResourceStream(strNetworksSchemaResource);
    if(iostream != null)
    {

     // load the schema first
     DataSet ds = new DataSet();
     ds.ReadXmlSchema( iostream );
     iostream.Close();

     if(File.Exists(strNetworksLocation))
     {
      // if the file exists, load it
      ds.ReadXml(strNetworksLocation);
     }

     // Networks_Id
     int netid = ds.Tables[0].Rows.Count;

     // Save the Server information...
     DataRow dr = ds.Tables[0].NewRow();
     dr["Network"] = sinfo.Name;
     dr["Host"] = sinfo.Host;
     dr["Port"] = sinfo.Port;
     dr["AutoConnect"] = sinfo.AutoConnect;
     // The new id is the current row count, e.g. 3 saved networks give id 3, which relies on the
     // file holding ids 0 to n-1.
     dr["NetworkInfo_Id"] = netid;
     ds.Tables[0].Rows.Add(dr);

     // loop through the channels
     foreach( ChannelInfo ci in sinfo.Channels )
     {
      DataRow drC = ds.Tables[1].NewRow();
      drC["NetworkInfo_Id"] = netid;
      drC["Channel"] = ci.Channel;
      drC["AutoJoin"] = ci.AutoJoin;
      drC["Key"] = ci.Key;
      ds.Tables[1].Rows.Add(drC);
     }

     // Write the modified XML File
     ds.WriteXml(strNetworksLocation);
     return true;
    }
   }catch{}
   return false;
  }

  /// <summary>
  /// Rewrites the whole file from the in-memory list, replacing its previous contents. Returns
  /// false when the file could not be written.
  /// </summary>
  public bool SaveServersList()
  {
  // Save the known list of servers to the networks.xml file
   try
   {
    // read the file
    Stream iostream = typeof(ServerList).Assembly.GetManifestResourceStream(strNetworksSchemaResource);
    if(iostream != null)
    {
     // load the schema first
     DataSet ds = new DataSet();
     ds.ReadXmlSchema( iostream );
     iostream.Close();

     int sid = 0;
     // Loop through the list of servers...
     foreach(ServerInfo sinfo in servers)
     {
      // Save the Server information...
            DataRow dr = ds.Tables[0].NewRow();
            dr["Network"] = sinfo.Name;
  dr["Host"] = sinfo.Host;
      dr["Port"] = sinfo.Port;
      dr["AutoConnect"] = sinfo.AutoConnect;
      dr["NetworkInfo_Id"] = sid;
      ds.Tables[0].Rows.Add(dr);

      // loop through the channels
      foreach( ChannelInfo ci in sinfo.Channels )
      {
       DataRow drC = ds.Tables[1].NewRow();
       drC["NetworkInfo_Id"] = sid;
       drC["Channel"] = ci.Channel;
       drC["AutoJoin"] = ci.AutoJoin;
       drC["Key"] = ci.Key;
       ds.Tables[1].Rows.Add(drC);
      }
      // Incremented only after the channels so they share their server's id, giving ids 0, 1, 2 in
      // list order.
      sid++;
     }

     // Write the modified XML File
     ds.WriteXml(strNetworksLocation);
     return true;
    }
   }catch{}
   return false;
  }

  /// <summary>
  /// We don't directly implement the IEnumerator Interface
  /// but we return the internal ArrayList enumerator instance
  /// </summary>
  public IEnumerator GetEnumerator()
  {
   // Adding or removing servers while this enumerator is in use makes it throw.
   return servers.GetEnumerator();
  }
 }
}
