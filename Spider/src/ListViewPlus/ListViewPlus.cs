/*
 * Supplies the data types behind a grouped list view. Group describes one heading with its colors,
 * font, bounds and item list. GroupCollection numbers groups by list position, Item extends
 * ListViewItem with a group index and tooltip, and ItemCollection wraps the owner control's items.
 * Both collections raise events around their changes so the owning control can react:
 * GroupCollection on add and remove, ItemCollection on add, remove and clear. An item is linked to
 * a group only through the integer GroupIndex, which Add sets to the group's list position at the
 * time it was added.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using System.Drawing;

namespace ListViewPlus
{
	public class Group
	{
		string mText;
		int mIndex;
		Color mleftLineColor = Color.FromArgb(166,202,240);
		Color mrightLineColor = Color.White;
		Font mfont = new Font("Tahoma",8.5f,FontStyle.Bold);
		Color mforeColor = Color.Black;
		Rectangle bounds;
		bool mvisible=false;
		/// <summary>
		/// Starts empty for each group; the setter replaces the whole list, so references to the
		/// old list no longer follow this group.
		/// </summary>
		ArrayList mitems = new ArrayList();
		public Group()
		{

		}
		public Group(string text,int index) 
		{
			mText=text;
			mIndex=index;
		}
		public Group(string text) 
		{
			mText=text;
		}
		public string GroupText 
		{
			set
			{
				mText=value;
			}
			get
			{
				return mText;
			}
		}
		public int GroupIndex
		{
			set
			{
				mIndex=value;
			}
			get
			{
				return mIndex;
			}
		}
		public Rectangle Bounds
		{
			get
			{
				return bounds;
			}
			set
			{
				bounds = value;
			}
		}
		public Color LineColorLeft
		{
			get
			{
				return mleftLineColor;
			}
			set
			{
				mleftLineColor=value;
			}
		}
		public Color LineColorRight
		{
			get
			{
				return mrightLineColor;
			}
			set
			{
				mrightLineColor=value;
			}
		}
		public Font GroupFont 
		{
			get
			{
				return mfont;
			}
			set
			{
				mfont=value;
			}
		}
		public Color ForeColor
		{
			get
			{
				return mforeColor;
			}
			set
			{
				mforeColor=value;
			}
		}
		
		public bool Visible
		{
			get
			{
				return mvisible;
			}
			set
			{
				mvisible=value;
			}
		}
		public ArrayList Items
		{
			get
			{
				return mitems;
			}
			set
			{
				mitems=value;
			}
		}

	}
	public class GroupCollection:CollectionBase
	{
		public delegate void GroupEventHandler(object sender, GroupEventArgs e);
		GroupEventHandler gepGroupAdded;
		public event GroupEventHandler GroupAdded 
		{
			add
			{
				gepGroupAdded+=value;
			}
			remove
			{
				gepGroupAdded-=value;
			}
		}
		GroupEventHandler gepGroupRemoved;
		public event GroupEventHandler GroupRemoved 
		{
			add
			{
				gepGroupRemoved+=value;
			}
			remove
			{
				gepGroupRemoved-=value;
			}
		}
		public class GroupEventArgs:EventArgs
		{
			int intIndex; 
			public int Index
			{
				get
				{
					return intIndex;
				}
			}
			public GroupEventArgs(int index)
			{
				intIndex = index;
			}
		}
		public GroupCollection()
		{

		}
		public Group this [int index]
		{
			get 
			{
				return List[index] as Group;
			}
			set
			{
				List[index]=value;
			}
		}
		public int this [Group group] 
		{
			get
			{
				return List.IndexOf(group);
			}
		}
		public int Add(Group group) 
		{
			int n = List.Add(group);
			// Raised before group.GroupIndex is stored, so a handler should read the index from
			// the event arguments rather than from the group.
			if(gepGroupAdded!=null)gepGroupAdded(this,new GroupEventArgs(n));
			// Returns the position the group took, which also becomes its GroupIndex.
			return group.GroupIndex=n;
		}
		public void AddRange(Group[] groups)
		{

			lock(List.SyncRoot) 
			{
				for(int x =0; x<groups.Length;x++)
				{
					// Unlike Add, each group gets its list position as GroupIndex before its event
					// fires.
					groups[x].GroupIndex=List.Add(groups[x]);
					if(gepGroupAdded!=null)gepGroupAdded(this,new GroupEventArgs(groups[x].GroupIndex));
				}
			}
		}
		public void Remove(Group group) 
		{
			List.Remove(group);
			// Remaining groups are not renumbered, so after a removal their GroupIndex values can
			// differ from their list positions; the event reports the removed group's stored
			// index.
			if(gepGroupRemoved!=null)gepGroupRemoved(this,new GroupEventArgs(group.GroupIndex));
		}
		public void Clear()
		{
			// Clears without raising GroupRemoved.
			List.Clear();
		}
		public int IndexOf(Group group) 
		{
			return List.IndexOf(group);
		}
	}
	public class Item: ListViewItem
	{
		/// <summary>
		/// -1 means the item is not assigned to any group.
		/// </summary>
		int mGroupIndex = -1;
		string strToolTip;
		/// <summary>
		/// Unlike the other constructors, this one keeps the default ListViewItem font.
		/// </summary>
		public Item()
		{

		}
		public Item(string text):base(text)
		{
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(string text, int imageIndex):base(text,imageIndex)
		{
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(string[] items):base(items)
		{
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(string[] items, int imageIndex):base(items,imageIndex)
		{
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(ListViewSubItem[] subItems, int imageIndex):base(subItems,imageIndex)
		{
			base.Font = new Font("Tahoma",8.25f);
		}
		/// <summary>
		/// The font argument reaches the base constructor but is then replaced by Tahoma 8.25, as
		/// in the other constructors.
		/// </summary>
		public Item(string[] items, int imageIndex, Color foreColor, Color backColor, Font font):base(items,imageIndex, foreColor, backColor, font)
		{
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(string text, int imageIndex, int groupIndex):base(text,imageIndex)
		{
			GroupIndex=groupIndex;
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(string text, int imageIndex, int groupIndex,string tooltip):base(text,imageIndex)
		{
			GroupIndex=groupIndex;
			strToolTip = tooltip;
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(string[] items, int imageIndex, int groupIndex):base(items,imageIndex)
		{
			GroupIndex=groupIndex;
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(string[] items, int imageIndex, int groupIndex,string tooltip):base(items,imageIndex)
		{
			GroupIndex=groupIndex;
			strToolTip = tooltip;
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(ListViewSubItem[] subItems, int imageIndex, int groupIndex):base(subItems,imageIndex)
		{
			GroupIndex=groupIndex;
			base.Font = new Font("Tahoma",8.25f);
		}
		public Item(string[] items, int imageIndex, Color foreColor, Color backColor, Font font, int groupIndex):base(items,imageIndex, foreColor, backColor, font)
		{
			GroupIndex=groupIndex;
			base.Font = new Font("Tahoma",8.25f);
		}
		public int GroupIndex
		{
			set
			{
				mGroupIndex=value;
			}
			get
			{
				return mGroupIndex;
			}
		}
		public string ToolTip
		{
			set
			{
				strToolTip = value;
			}
			get
			{
				return strToolTip;
			}
		}
	}
	public class ListViewItemEventArgs:EventArgs 
	{
		/// <summary>
		/// Public field, so handlers can read and even replace the item reference.
		/// </summary>
		public Item item;
		int intIndex; 
		public int Index
		{
			get
			{
				return intIndex;
			}
		}
		public ListViewItemEventArgs(Item i,int index)
		{
			item  = i;
			intIndex = index;
		}
	}
	public class ItemCollection:ListView.ListViewItemCollection
	{
		ListViewItemEventHandler lep_ItemAdded;
		ListViewItemEventHandler lep_ItemRemoved;

		EventHandler eventItemsClearing;
		EventHandler eventItemsCleared;
		public event ListViewItemEventHandler ItemAdded 
		{
			add
			{
				lep_ItemAdded+=value;
			}
			remove
			{
				lep_ItemAdded-=value;
			}
		}
		public event ListViewItemEventHandler ItemRemoved 
		{
			add
			{
				lep_ItemRemoved+=value;
			}
			remove
			{
				lep_ItemRemoved-=value;
			}
		}
		public event EventHandler ItemsClearing 
		{
			add
			{
				eventItemsClearing+=value;
			}
			remove
			{
				eventItemsClearing-=value;
			}
		}
		public event EventHandler ItemsCleared 
		{
			add
			{
				eventItemsCleared+=value;
			}
			remove
			{
				eventItemsCleared-=value;
			}
		}
		ListViewEx parent;
		// Mono's ListViewItemCollection(owner) keeps a list of its own that the control never
		// shows, so every call goes to the owner's own Items (on .NET both are the same list).
		ListView.ListViewItemCollection ownerItems;
		public ItemCollection (ListViewEx owner):base(owner)
		{
			parent = owner;
			ownerItems = ((ListView)owner).Items;
		}

		/// <summary>
		/// Declared with new, so code holding a ListViewItemCollection reference reaches the base
		/// members instead; entries that are not an Item come back null.
		/// </summary>
		public new Item this[int index]
		{
			get { return ownerItems[index] as Item; }
		}

		public new int Count
		{
			get { return ownerItems.Count; }
		}

		public new IEnumerator GetEnumerator()
		{
			return ownerItems.GetEnumerator();
		}

		/// <summary>
		/// Not an override, so adds made through the base collection type or the control's own
		/// Items raise no ItemAdded; Index is read after insertion so it reflects the item's place
		/// in the list.
		/// </summary>
		public void Add(Item Lvi)
		{
			ownerItems.Add (Lvi);
			if(lep_ItemAdded!=null)lep_ItemAdded(this,new ListViewItemEventArgs(Lvi,Lvi.Index));		
		}

		public void AddRange(Item[] Lvi)
		{
			ownerItems.AddRange (Lvi);
			foreach(Item x in Lvi)
			{
				if(lep_ItemAdded!=null)lep_ItemAdded(this,new ListViewItemEventArgs(x,x.Index));				
			}
		}

		public void Remove(Item Lvi)
		{
			// Captured before removal because a ListViewItem's Index is -1 once it leaves the
			// list.
			int idx = Lvi.Index;
			ownerItems.Remove ( Lvi );
			if(lep_ItemRemoved!=null)lep_ItemRemoved(this,new ListViewItemEventArgs(Lvi,idx));				
		}

		public override void Clear()
		{
			// Raised before the items are cleared, so handlers can still walk the items.
			if(eventItemsClearing!=null)eventItemsClearing(this,new EventArgs());
			ownerItems.Clear();
			// Raised once the list is empty; neither clear event carries item data.
			if(eventItemsCleared!=null)eventItemsCleared(this,new EventArgs());
		}

		public void RemoveAt(int index)
		{
			// Fetched first so the handler receives the removed item; it is null when the entry is
			// a plain ListViewItem rather than an Item.
			Item Lvi = this[index];
			ownerItems.RemoveAt(index);
			if(lep_ItemRemoved!=null)lep_ItemRemoved(this,new ListViewItemEventArgs(Lvi,index));				
		}
	}
}
