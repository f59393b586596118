using System;
using System.Collections;

namespace TabBarPlus
{
	public class TabCollection : IEnumerable
	{
		// events
		public event TabEventHandler OnTabAdded;
		public event TabEventHandler OnTabRemoved;

		// tab array list
		private ArrayList tabs;

		public TabCollection()
		{
			tabs = new ArrayList();
		} // TabCollection

		public Tab this[int index]  
		{
			get
			{
				return tabs[index] as Tab;
			} // get
		} // this

		public int Count
		{
			get
			{
				return tabs.Count;
			} // get
		} // Count

		public void Add(Tab tab)
		{
			tabs.Add(tab);

			// The new tab is always last, so its position is Count - 1.
			if (OnTabAdded != null)
				OnTabAdded(tabs.Count - 1);
		} // Add

		public void Remove(Tab tab)
		{
			tabs.Remove(tab);

			// Only listed tabs are renumbered, so the removed tab still reports its old index.
			ChangeIndicies();

			if (OnTabRemoved != null)
				OnTabRemoved(tab.Index); 
		} // Remove

		public void RemoveAt(int index)
		{
			Tab tab = tabs[index] as Tab;
			tabs.Remove(tab);

			ChangeIndicies();

			if (OnTabRemoved != null)
				OnTabRemoved(index); 
		} // RemoveAt

		public void Clear()
		{
			tabs.Clear();

			// Every tab from position 0 on is gone, so listeners lay out and select again.
			if (OnTabRemoved != null)
				OnTabRemoved(0);
		} // Clear

		public IEnumerator GetEnumerator() 
		{
			return tabs.GetEnumerator(); 
		} // GetEnumerator

		/// <summary>
		/// Removing the tab at 1 of 3 renumbers the tab at 2 to 1.
		/// </summary>
		public void ChangeIndicies()
		{
			for (int i = 0; i < tabs.Count; i++)
			{
				Tab tab = (Tab)(tabs[i]);
				tab.Index = i;
			} // next
		} // ChangeIndicies
	} // TabCollection
} // TabBarPlus
