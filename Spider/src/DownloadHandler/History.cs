/*
 * Holds records of downloads as plain property bags and keeps them in an ordered list that raises
 * an event after each addition or removal. History is a set of independent get/set properties with
 * no checks between them; the sizes and speeds are kept as text. HistoryCollection stores the
 * entries in an ArrayList in insertion order. Subscribers hear of changes only through the
 * collection's Add, Remove and RemoveAt calls, and the two lookups scan the list from the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DownloadHandler
{
    /// <summary>
    /// A new instance has null strings, zero integers and DateTime.MinValue timestamps until a
    /// caller sets them; nothing ties FinishedOn to StartedOn.
    /// </summary>
    public class History
    {
        private int intID;
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }
        private string strTitle;
        public string Title
        {
            get { return strTitle; }
            set { strTitle = value; }
        }
        private string strNick;
        public string Nick
        {
            get { return strNick; }
            set { strNick = value; }
        }
        private string strFile;
        public string File
        {
            get { return strFile; }
            set { strFile = value; }
        }
        private string strSize;
        public string Size
        {
            get { return strSize; }
            set { strSize = value; }
        }
        private string strLocation;
        public string Location
        {
            get { return strLocation; }
            set { strLocation = value; }
        }
        private int intResumed;
        public int Resumed
        {
            get { return intResumed; }
            set { intResumed = value; }
        }
        private string strAverageSpeed;
        public string AverageSpeed
        {
            get { return strAverageSpeed; }
            set { strAverageSpeed = value; }
        }
        private string strTrigger;
        public string Trigger
        {
            get { return strTrigger; }
            set { strTrigger = value; }
        }
        private string strNetwork;
        public string Network
        {
            get { return strNetwork; }
            set { strNetwork = value; }
        }
        private DateTime dtStartedOn;
        public DateTime StartedOn
        {
            get { return dtStartedOn; }
            set { dtStartedOn = value; }
        }
        private DateTime dtFinishedOn;
        public DateTime FinishedOn
        {
            get { return dtFinishedOn; }
            set { dtFinishedOn = value; }
        }
        private string strType;
        public string Type
        {
            get { return strType; }
            set { strType = value; }
        }
    }

    /// <summary>
    /// Only the non-generic IEnumerable is implemented, so foreach over the collection yields
    /// object unless the loop variable is typed as History.
    /// </summary>
    public class HistoryCollection : IEnumerable
    {
        private ArrayList historyitems;
        public int Count { get { return historyitems.Count; } }
        /// <summary>
        /// Read-only and cast with as; an index outside 0..Count-1 throws from the ArrayList.
        /// Replacing an entry therefore goes through Remove and Add, which fire the events.
        /// </summary>
        public History this[int index] { get { return historyitems[index] as History; } }
        public HistoryCollection()
        {
            historyitems = new ArrayList();
        }
        /// <summary>
        /// The private backing event is invoked only inside this class, in Add, Remove and
        /// RemoveAt; outside code can only subscribe or unsubscribe.
        /// </summary>
        private event HistoryEventHandler OnHistoryAddedEvent;
        public event HistoryEventHandler OnHistoryAdded
        {
            add
            {
                OnHistoryAddedEvent += value;
            }
            remove
            {
                OnHistoryAddedEvent -= value;
            }
        }
        private event HistoryEventHandler OnHistoryRemovedEvent;
        public event HistoryEventHandler OnHistoryRemoved
        {
            add
            {
                OnHistoryRemovedEvent += value;
            }
            remove
            {
                OnHistoryRemovedEvent -= value;
            }
        }
        /// <summary>
        /// The item is stored before handlers run, so they already see it through Count and the
        /// indexer. Duplicates and null are accepted, and each call fires once.
        /// </summary>
        public void Add(History historyitem)
        {
            historyitems.Add(historyitem);
            if (OnHistoryAddedEvent != null)
                OnHistoryAddedEvent(historyitem);
        }
        /// <summary>
        /// ArrayList.Remove drops only the first equal entry and does nothing when none matches.
        /// The removed event fires in both cases.
        /// </summary>
        public void Remove(History historyitem)
        {
            historyitems.Remove(historyitem);
            if (OnHistoryRemovedEvent != null)
                OnHistoryRemovedEvent(historyitem);
        }
        public void RemoveAt(int index)
        {
            // An index outside the list throws before any event fires. The entry at the index is
            // removed, and that entry is the one passed to handlers.
            History tmphistoryitem = historyitems[index] as History;
            historyitems.RemoveAt(index);
            if (OnHistoryRemovedEvent != null)
                OnHistoryRemovedEvent(tmphistoryitem);
        }
        /// <summary>
        /// Returns the first match in insertion order, or null when no entry has the ID. When IDs
        /// repeat, the earlier entry wins.
        /// </summary>
        public History GetHistoryFromID(int id)
        {
            History tmps = null;
            foreach (History tmp in historyitems)
            {
                if (tmp.ID == id)
                {
                    tmps = tmp;
                    break;
                }
            }
            return tmps;
        }
        /// <summary>
        /// The comparison is exact and case-sensitive. Location "C:\dl" with File "a.zip" matches
        /// "C:\dl\a.zip" but not "c:\dl\a.zip". A Location of "C:\" builds "C:\\a.zip" with two
        /// backslashes.
        /// </summary>
        public History GetHistoryFromFileLocation(string filelocation)
        {
            History tmps = null;
            foreach (History tmp in historyitems)
            {
                string thisfile = tmp.Location + "\\" + tmp.File;
                if (thisfile == filelocation)
                {
                    tmps = tmp;
                    break;
                }
            }
            return tmps;
        }
        /// <summary>
        /// This is the ArrayList's own enumerator, so adding or removing entries while a foreach is
        /// running throws InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return historyitems.GetEnumerator();
        }
    }
}
