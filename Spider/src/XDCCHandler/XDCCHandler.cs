/*
 * Keeps an in-memory model of XDCC bots and their packs, and raises events when it changes.
 * XDCCBot owns a PackCollection, subscribes to its add and remove events in its constructor, and
 * forwards each Pack to its own events, so a listener on the bot hears about packs without holding
 * the collection. The Nick, IsOnline and FreeSlots setters on XDCCBot raise events only when the
 * value actually changes. XDCCBotCollection groups bots, finds them by index or nick, and raises
 * events before and after Clear. Every value is kept as a string and none is parsed.
 */
namespace XDCCHandler
{
	using System;
	using System.Collections;

	#region Pack Class
	/// <summary>
	/// Stores one pack's strings plus the bot that owns it; Owner is fixed by the constructor and
	/// has no setter.
	/// </summary>
	public class Pack
	{
		string strPackNum;
		string strDownloads;
		string strPackSize;
		string strPackTitle;

		XDCCBot owner;

		public string PackNumber
		{
			get
			{
				return strPackNum;
			}
			set
			{
				strPackNum = value;
			}
		}

		public string Downloads
		{
			get
			{
				return strDownloads;
			}
			set
			{
				strDownloads = value;
			}
		}

		public string PackSize
		{
			get
			{
				return strPackSize;
			}
			set
			{
				strPackSize = value;
			}
		}

		public string PackTitle
		{
			get
			{
				return strPackTitle;
			}
			set
			{
				strPackTitle = value;
			}
		}

		public XDCCBot Owner
		{
			get
			{
				return this.owner;
			}
		}

		public Pack (string packnumber,string totaldownloads,string size,string packtitle,XDCCBot xdccbot)
		{
			this.strPackNum = packnumber;
			this.strDownloads = totaldownloads;
			this.strPackSize = size;
			this.strPackTitle = packtitle;

			this.owner = xdccbot;
		}
	}
	#endregion

	#region Pack Collection
	/// <summary>
	/// Wraps an ArrayList and raises an event after each add or remove; it stores duplicates
	/// exactly as given.
	/// </summary>
	public class PackCollection :  IEnumerable
	{
		ArrayList packs;

		//Add Event 
		public event PackCollectionEventHandler OnPackAdded;

		//Added Event
		public event PackCollectionEventHandler OnPackRemoved;

		public delegate void PackCollectionEventHandler (Pack pack);

		/// <summary>
		/// Returns null when the element is not a Pack; an index out of range still throws.
		/// </summary>
		public Pack this[int index]
		{
			get
			{
				return packs[index] as Pack;
			}
		}

		public int Count
		{
			get
			{
				return this.packs.Count;
			}
		}


		public PackCollection ()
		{
			packs = new ArrayList();
		}

		public void Add (Pack pack)
		{
			packs.Add(pack);

			if (OnPackAdded != null)
				OnPackAdded(pack);
		}

		public void Remove (Pack pack) 
		{
			// ArrayList.Remove removes only the first equal entry and does nothing if the pack is
			// absent, but OnPackRemoved is raised in both cases.
			packs.Remove(pack);

			if (OnPackRemoved != null)
				OnPackRemoved(pack);
		}

		public void RemoveAt (int index)
		{
			// The pack is read before removal so handlers receive it; an index out of range throws
			// here, before any change or event.
			Pack pack = (Pack) packs[index];

			packs.RemoveAt(index);

			if (OnPackRemoved != null)
				OnPackRemoved(pack);
		}

		public IEnumerator GetEnumerator ()
		{
			return packs.GetEnumerator();
		}

		
	}
	#endregion

	#region XDCCBot
	public class XDCCBot
	{
		string strBotServedPacks = "";
		string strOldNick;
		/// <summary>
		/// Null until the first FreeSlots assignment; CheckForSlotsChange treats null as having no
		/// baseline.
		/// </summary>
		string strPrevFreeSlots;
		string strBotNick;
		string strTotalSlots;
		string strFreeSlots;
		string strCurrentBandwidth;
		string strRecordBandwidth;
		string strBotRecordSpeed;
		string strBotNetwork;
		string strMinSpeed;
		string strMaxSpeed;

		bool bIsBotOnline;

		PackCollection packs;

		#region Events
		//Add Event 
		public event XDCCBotEventHandler OnPackAdded;

		//Added Event
		public event XDCCBotEventHandler OnPackRemoved;

		//Added Event
		public event XDCCBotHandler OnOnlineStatusChanged;

		//Added Event 
		public event XDCCBotHandler OnNickChanged;

		//Added Event 
		public event XDCCBotHandler OnSlotStatusChanged;
		#endregion

		#region EventHandler
		public delegate void XDCCBotEventHandler (Pack pack);
		public delegate void XDCCBotHandler (XDCCBot xdccbot);
		#endregion

		public XDCCBot (string nick,string network)
		{		
			this.strBotNetwork = network;
			this.strBotNick = nick;
			// Starting online means that setting IsOnline to true first raises no event.
			this.bIsBotOnline = true;
			this.packs = new PackCollection();
			// Only this collection is wired to the relay handlers; a collection assigned later
			// through Packs is not subscribed, so its adds and removes never reach the bot's
			// events.
			this.packs.OnPackAdded+=new PackCollection.PackCollectionEventHandler(packs_OnPackAdded);
			this.packs.OnPackRemoved +=new PackCollection.PackCollectionEventHandler(packs_OnPackRemoved);
		}

		#region Properties
		public string ServedPacks
		{
			set{ strBotServedPacks = value; }
			get{ return strBotServedPacks; }
		}

		public string MinSpeed
		{
			get
			{
				return this.strMinSpeed;
			}
			set
			{
				this.strMinSpeed = value;
			}
		}

		public string MaxSpeed
		{
			get
			{
				return this.strMaxSpeed;
			}
			set
			{
				this.strMaxSpeed = value;
			}
		}

		public string Network
		{
			set {strBotNetwork = value;}
			get {return strBotNetwork;}
		}

		public string TotalSlots	
		{
			set {strTotalSlots = value;}
			get {return strTotalSlots;}
		}

		public string FreeSlots
		{
			
			// The value is stored before CheckForSlotsChange runs, because that method compares
			// the stored field with the last one it recorded. E.g. "3", then "3", then "2": the
			// first records a baseline, the second does nothing and the third raises
			// OnSlotStatusChanged.
			set 
			{
				strFreeSlots = value;

				// Change the slots
				
				CheckForSlotsChange();
					
			}
			get {return strFreeSlots;}

		}

		public string RecordSpeed
		{
			set { strBotRecordSpeed = value;}
			get { return strBotRecordSpeed; }
		}

		public string CurrentBandWidth
		{
			set{ strCurrentBandwidth = value;}
			get{ return strCurrentBandwidth; }
		}

		public string RecordBandWidth
		{
			set{ strRecordBandwidth = value;}
			get{ return strRecordBandwidth; }
		}

		public bool IsOnline
		{
			set	 
			{
				if(bIsBotOnline!=value)
				{
					bIsBotOnline = value; 

					if(OnOnlineStatusChanged!=null)
						OnOnlineStatusChanged(this);
				}
			}
			get {return bIsBotOnline;}
		}		

		

		/// <summary>
		/// Kept only as plain storage; the Nick setter does not fill it.
		/// </summary>
		public string OldNick
		{
			set	 {strOldNick = value;}
			get {return strOldNick;}
		}

		public string Nick
		{
			set
			{	
				// if the nick changes and somebody has registered this event fire it
				if(strBotNick!=value)
				{
					strBotNick = value;


					// Handlers see the new nick already stored; the old one is not kept by this
					// setter.
					if(OnNickChanged!=null)
						OnNickChanged(this);
				}
			}
			get {return strBotNick;}
		}

		public PackCollection Packs
		{
			get
			{
				return packs;
			}

			set
			{
				packs = value;
			}
		}
		#endregion

		#region Members
		/// <summary>
		/// Matches on the PackNumber string, not on the reference; PackCollection.Add does not call
		/// this, so any check for duplicates before adding is left to callers.
		/// </summary>
		public bool PackExists(Pack pack)
		{
			bool found = false;

			foreach(Pack p in packs)
			{
				if(p.PackNumber==pack.PackNumber)
				{
					found = true;
					break;
				}
			}

			return found;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The first call only records a baseline; each later change from the last value raises
		/// the event.
		/// </summary>
		private void CheckForSlotsChange()
		{
			if(strPrevFreeSlots==null)
			{
				strPrevFreeSlots = strFreeSlots;
				return;
			}

			if(strPrevFreeSlots != strFreeSlots)
			{
				// Slots Have Been Changed
				strPrevFreeSlots = strFreeSlots;
				if(OnSlotStatusChanged!=null)
					OnSlotStatusChanged(this);
			}
		
		}
		#endregion

		#region Event Handler
		/// <summary>
		/// Passes the same Pack from the collection's event on to the bot's own event.
		/// </summary>
		private void packs_OnPackAdded (Pack pack)
		{
			if (OnPackAdded != null)
				OnPackAdded(pack);
		}

		private void packs_OnPackRemoved (Pack pack)
		{
			if (OnPackRemoved != null)
				OnPackRemoved(pack);
		}
		#endregion

	}
	#endregion

	#region XDCCBotCollection
	public class XDCCBotCollection : IEnumerable
	{
		ArrayList xdccbots;

		//Add Event 
		public event XDCCBotEventHandler OnXDCCBotAdded;

		//Added Event
		public event XDCCBotEventHandler OnXDCCBotRemoved;

		public event XDCCBotsClearingEventHandler OnXDCCBotsClearing;

		public event XDCCBotsClearedEventHandler OnXDCCBotsCleared;

		#region Properties
		public int Count
		{
			get
			{
				return xdccbots.Count;
			}
		}


		public XDCCBot this[int index]
		{
			get
			{
				return xdccbots[index] as XDCCBot;
			}
		}

		/// <summary>
		/// Searches in order and returns the first bot whose Nick equals the argument exactly, with
		/// case counting, or null when none does.
		/// </summary>
		public XDCCBot this[string nick]
		{

			get
			{
				for (int i = 0; i < xdccbots.Count; i ++)
				{
					XDCCBot xdccbot = xdccbots[i] as XDCCBot;

					if (xdccbot.Nick == nick)
						return xdccbot;
				}

				return null;
			}
		}
		#endregion

		public XDCCBotCollection ()
		{
			this.xdccbots = new ArrayList();
		}

		#region Methods
		public void Add (XDCCBot xdccbot)
		{
			xdccbots.Add(xdccbot);

			if (OnXDCCBotAdded != null)
				OnXDCCBotAdded(xdccbot);
		}

		public void Remove (XDCCBot xdccbot) 
		{
			// Raises OnXDCCBotRemoved even when the bot was not in the list.
			xdccbots.Remove(xdccbot);

			if (OnXDCCBotRemoved != null)
				OnXDCCBotRemoved(xdccbot);
		}

		public void RemoveAt (int index)
		{
			XDCCBot xdccbot = (XDCCBot) xdccbots[index];

			xdccbots.RemoveAt(index);

			if (OnXDCCBotRemoved != null)
				OnXDCCBotRemoved(xdccbot);
		}

		/// <summary>
		/// Clearing handlers run while the bots are still in the list, and cleared handlers run
		/// after it is empty; no removed event is raised for any single bot.
		/// </summary>
		public void Clear ()
		{
			// we fire event that we are clearing ALL bots
			if (OnXDCCBotsClearing != null)
				OnXDCCBotsClearing();

			xdccbots.Clear();

			// we are done clearing, fire the event
			if (OnXDCCBotsCleared != null)
				OnXDCCBotsCleared();
		}
		#endregion

		public IEnumerator GetEnumerator ()
		{
			return xdccbots.GetEnumerator();
		}

		
	}
	#endregion
}
