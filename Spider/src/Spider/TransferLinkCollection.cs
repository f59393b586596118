/*
 * Holds TransferLink objects in insertion order in an ArrayList, with indexed read, add, remove
 * and clear, and enumeration that yields the stored objects.
 */
using System.Collections;

namespace Spider
{
	public class TransferLinkCollection : IEnumerable
	{
		private ArrayList arrTransferLinks;
		public TransferLink this[int index]
		{
			get
			{
				return arrTransferLinks[index] as TransferLink;
			}
		}
		public TransferLinkCollection()
		{
			arrTransferLinks = new ArrayList();
		}
		public void Add(TransferLink transferlink)
		{
			arrTransferLinks.Add(transferlink);
		}
		public void Remove(TransferLink transferlink)
		{
			// ArrayList removes only the first matching entry, and does nothing if the link is
			// absent.
			arrTransferLinks.Remove(transferlink);
		}
		public void RemoveAt(int index)
		{
			arrTransferLinks.RemoveAt(index);
		}
		public void Clear()
		{
			arrTransferLinks.Clear();
		}
		public IEnumerator GetEnumerator()
		{
			return arrTransferLinks.GetEnumerator();
		}
	}
}
