/*
 * Keeps download queue entries and tells listeners when they change. Queue is a plain mutable
 * record of one entry, with fields such as nick, trigger, pack number, file, status and resume
 * state, and it does no checks of its own. QueueCollection keeps these entries in an ArrayList in
 * the order they were added. Its add and remove methods change the list first and then raise their
 * event on the caller's thread. Lookup by ID is a linear scan that returns the first match.
 */
using System;
using System.Collections;

namespace DownloadHandler
{
    public class Queue
    {
        private int intID;
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }
        private string strNick;
        public string Nick
        {
            get { return strNick; }
            set { strNick = value; }
        }
        private string strType;
        public string Type
        {
            get { return strType; }
            set { strType = value; }
        }
        private string strTrigger;
        public string Trigger
        {
            get { return strTrigger; }
            set { strTrigger = value; }
        }
        private string strDirectory;
        public string Directory
        {
            get { return strDirectory; }
            set { strDirectory = value; }
        }
        private string strTitle;
        public string Title
        {
            get { return strTitle; }
            set { strTitle = value; }
        }
        private int intPack;
        public int Pack
        {
            get { return intPack; }
            set { intPack = value; }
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
        private string strNetwork;
        public string Network
        {
            get { return strNetwork; }
            set { strNetwork = value; }
        }
        private string strStatus;
        public string Status
        {
            get { return strStatus; }
            set { strStatus = value; }
        }
        /// <summary>
        /// Resume and TimesResumed are separate values here, and setting one does not change the
        /// other.
        /// </summary>
        private bool bResume;
        public bool Resume
        {
            get { return bResume; }
            set { bResume = value; }
        }
        private int intTimesResumed;
        public int TimesResumed
        {
            get { return intTimesResumed; }
            set { intTimesResumed = value; }
        }
    }

    public class QueueCollection : IEnumerable
    {
        /// <summary>
        /// Holds the entries in insertion order. Only Add puts items into it, so the "as Queue"
        /// casts give back what Add stored, including null if null was added.
        /// </summary>
        private ArrayList queues;
        public int Count { get { return queues.Count; } }
        /// <summary>
        /// An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from the ArrayList.
        /// </summary>
        public Queue this[int index] { get { return queues[index] as Queue; } }
        public QueueCollection()
        {
            queues = new ArrayList();
        }
        /// <summary>
        /// This private event is the backing store for the public OnQueueAdded accessors below,
        /// which only forward subscriptions. Only Add raises it.
        /// </summary>
        private event QueueEventHandler OnQueueAddedEvent;
        public event QueueEventHandler OnQueueAdded
        {
            add
            {
                OnQueueAddedEvent += value;
            }
            remove
            {
                OnQueueAddedEvent -= value;
            }
        }
        /// <summary>
        /// This is the backing store for OnQueueRemoved, and Remove and RemoveAt both raise it.
        /// </summary>
        private event QueueEventHandler OnQueueRemovedEvent;
        public event QueueEventHandler OnQueueRemoved
        {
            add
            {
                OnQueueRemovedEvent += value;
            }
            remove
            {
                OnQueueRemovedEvent -= value;
            }
        }
        /// <summary>
        /// The added event fires after the entry is stored, so handlers already see it through
        /// Count and the indexer.
        /// </summary>
        public void Add(Queue queue)
        {
            queues.Add(queue);
            // The delegate is null while nothing is subscribed, so the check skips the call
            // instead of throwing.
            if (OnQueueAddedEvent != null)
                OnQueueAddedEvent(queue);
        }
        /// <summary>
        /// Handlers are notified even if the entry was absent and nothing was removed.
        /// </summary>
        public void Remove(Queue queue)
        {
            queues.Remove(queue);
            if (OnQueueRemovedEvent != null)
                OnQueueRemovedEvent(queue);
        }
        public void RemoveAt(int index)
        {
            // An out-of-range index throws here, before the list changes or any event fires.
            Queue tmpqueue = queues[index] as Queue;
            queues.RemoveAt(index);
            // Handlers get the entry that was read before removal, even though it is no longer in
            // the list.
            if (OnQueueRemovedEvent != null)
                OnQueueRemovedEvent(tmpqueue);
        }
        /// <summary>
        /// Returns the first queue entry with this ID, or null when none matches. IDs are not
        /// checked for uniqueness on Add.
        /// </summary>
        public Queue GetQueueFromID(int id)
        {
            Queue tmps = null;
            foreach (Queue tmp in queues)
            {
                // If Add stored a null entry, the scan throws NullReferenceException when it
                // reaches that entry, unless a match was found earlier.
                if (tmp.ID == id)
                {
                    tmps = tmp;
                    break;
                }
            }
            return tmps;
        }
        /// <summary>
        /// Changing the collection during a foreach over this enumerator makes the enumeration
        /// throw.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return queues.GetEnumerator();
        }
    }
}
