namespace SolsaVex.Net
{
	/// <summary>
	/// One pack of a bot's list, as read from its ad line ("#1", "5x", "700M", title).
	/// </summary>
	public class Packs
	{
		string strPackNumber;
		string strPackDownloads;
		string strPackSize;
		string strPackTitle;

		public string PackNumber
		{
			get { return strPackNumber; }
		}

		public Packs(string number, string downloads, string size, string title)
		{
			strPackNumber = number;
			strPackDownloads = downloads;
			strPackSize = size;
			strPackTitle = title;
		}
	}
}
