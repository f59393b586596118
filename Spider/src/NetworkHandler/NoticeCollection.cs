using System.Collections;

namespace NetworkHandler
{
	/// <summary>
	/// Wraps an ArrayList and raises an event after each add, remove or clear, so listeners see the
	/// collection already changed.
	/// </summary>
	public class NoticeCollection : IEnumerable
	{
		private ArrayList notices;

		/// <summary>
		/// Numerical indexer
		/// </summary>
		public Notice this[int index]
		{
			get
			{
				// The "as" cast gives null rather than throwing if a non-Notice was stored; an
				// out-of-range index still throws.
				return notices[index] as Notice;
			}
		}

		public int Count
		{
			get { return notices.Count; }
		}


		public NoticeCollection()
		{
			notices = new ArrayList();
		}

		/// <summary>
		/// Adds a notice message to the end of the collection
		/// </summary>
		/// <param name="notice">A notice message object</param>
		public void Add(Notice notice)
		{
			notices.Add(notice);

			// Copying the event to a local before testing would avoid a race if a handler
			// unsubscribes on another thread; here the field is read twice.
			if(OnNoticeAdded != null)
			{
				// raise event
				OnNoticeAdded(notice);
			}
		}

		/// <summary>
		/// Removes a notice message from the collection
		/// </summary>
		/// <param name="notice">A notice message object</param>
		public void Remove(Notice notice)
		{
			// ArrayList.Remove drops only the first equal match and does nothing if absent, yet
			// OnNoticeRemoved is still raised.
			notices.Remove(notice);

			if(OnNoticeRemoved != null)
			{
				// raise event
				OnNoticeRemoved(notice);
			}
		}

		/// <summary>
		/// Clears the notice collection
		/// </summary>
		public void Clear()
		{
			notices.Clear();

			if(OnNoticesCleared != null)
			{
				OnNoticesCleared();
			}
		}

		/// <summary>
		/// Removes a notice message at a given index.
		/// </summary>
		/// <param name="index">An integer index value.</param>
		public void RemoveAt(int index)
		{
			// Removal goes by value, not position, so with duplicate references the first
			// occurrence is removed, which may not be the one at index.
			Notice n = notices[index] as Notice;
			notices.Remove(n);
			if(OnNoticeRemoved != null)
			{
				// raise event
				OnNoticeRemoved(n);
			}
		}

		/// <summary>
		/// This gets a C# enumerator
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator()
		{
			// Enumerating while Add or Remove runs makes the ArrayList enumerator throw on the
			// next MoveNext.
			return notices.GetEnumerator();
		}

		#region Members
		public event NoticeEventHandler OnNoticeAdded;
		public event NoticeEventHandler OnNoticeRemoved;
		public event NoticeClearEventHandler OnNoticesCleared;
		#endregion

	}
}
