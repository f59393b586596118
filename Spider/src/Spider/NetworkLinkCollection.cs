/*
 * NetworkLink pairs a link string with the time it was received, fixed at construction.
 * NetworkLinkCollection keeps such links in an ArrayList, with a typed indexer and an enumerator
 * for foreach.
 */
using System;
using System.Collections;

namespace Spider
{
	public class NetworkLink
		{
		private string strLink;
		private DateTime dtRecieved;

		public string Link
			{ get { return strLink; } }

		public DateTime TimeRecieved
			{ get { return dtRecieved; } }
		
		public NetworkLink(string link, DateTime datetime)
			{
			this.strLink = link;
			this.dtRecieved = datetime;
			}
		}

	public class NetworkLinkCollection :IEnumerable
		{		
		private ArrayList arrNetworkLinks;

		public NetworkLink this[int index]
			{
			// Add accepts only NetworkLink, so the as cast yields the stored link; an index out of
			// range throws.
			get { return arrNetworkLinks[index] as NetworkLink; }	
			}

		public NetworkLinkCollection()	
			{ arrNetworkLinks = new ArrayList(); }

		public void Add(NetworkLink networklink)
			{ arrNetworkLinks.Add(networklink); }

		/// <summary>
		/// Removes the first entry equal to the argument; NetworkLink does not override Equals, so
		/// this is the same instance.
		/// </summary>
		public void Remove(NetworkLink networklink)
			{ arrNetworkLinks.Remove(networklink); }

		public void RemoveAt(int index)
			{ arrNetworkLinks.RemoveAt(index); }

		public void Clear()
			{ arrNetworkLinks.Clear(); }

		public IEnumerator GetEnumerator()
			{ return arrNetworkLinks.GetEnumerator(); }
		}
}
