/*
 * Immutable pair of a link string and the time it was received, both fixed by the constructor.
 */
using System;

namespace Spider
{
	public class TransferLink
	{
		private string strLink;
		private DateTime dtRecieved;
		public string Link
		{
			get { return strLink; }
		}
		public DateTime TimeRecieved
		{
			get { return dtRecieved;}
		}
		public TransferLink(string link,DateTime datetime)
		{
			strLink=link;
			dtRecieved = datetime;
		}
	}
}
