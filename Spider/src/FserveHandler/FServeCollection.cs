/*
 * Keeps an ordered list of FServe objects, found by position or by Nick, and raises events when
 * the list changes. Add, Remove and RemoveAt fire their event after the list has changed. Clear
 * fires OnFServesClearing while the entries are still present and OnFServesCleared once the list
 * is empty.
 */
using System.Collections;

namespace FserveHandler
{
	/// <summary>
	/// Manages a collection of FServes
	/// </summary>
	public class FServeCollection : IEnumerable
	{
		private ArrayList fserves;

		public FServeCollection()
		{
			this.fserves = new ArrayList();
		}

		public int Count
		{
			get
			{
				return this.fserves.Count;
			}
		}

        public event FServeEventHandler OnFServeAdded;
        public event FServeEventHandler OnFServeRemoved;
        public event FServesClearingEventHandler OnFServesClearing;
        public event FServesClearedEventHandler OnFServesCleared;

		public void Add(FServe fserve)
		{
			this.fserves.Add(fserve);
            if (this.OnFServeAdded != null)
            {
                this.OnFServeAdded(fserve);
            }
		}

		public void Remove(FServe fserve)
		{
			// ArrayList.Remove drops only the first matching entry. OnFServeRemoved is raised even
			// when the entry was not in the list.
			this.fserves.Remove(fserve);
            if (this.OnFServeRemoved != null)
            {
                this.OnFServeRemoved(fserve);
            }
		}

		public void RemoveAt(int index)
		{
            // The entry is read before removal so the event can pass it on. A bad index throws
            // here, before anything changes.
            FServe fserve = (FServe)this.fserves[index];
			this.fserves.RemoveAt (index);
            if (this.OnFServeRemoved != null)
            {
                this.OnFServeRemoved(fserve);
            }
		}

		public void Clear()
		{
            if (this.OnFServesClearing != null)
            {
                this.OnFServesClearing();
            }
			this.fserves.Clear ();
            if (this.OnFServesCleared != null)
            {
                this.OnFServesCleared();
            }
		}

		public FServe this [int index]  
		{
			get  
			{
                return this.fserves[index] as FServe;
			}
		}

		public FServe this [string nick]  
		{
			get  
			{
				// Returns the first entry whose Nick equals nick, or null if there is no match.
				foreach (FServe fserve in this.fserves)
				{
					if (fserve.Nick == nick)
					{
						return fserve;
					}
				}
                return null;
			}
		}
		#region IEnumerable Members

		public IEnumerator GetEnumerator() 
		{
			// Adding or removing entries while this enumerator is in use makes it throw.
			return this.fserves.GetEnumerator();
		}
		#endregion
	}
}
