/*
 * Describes one listed packet as strings, plus first and last sighting times and an integer
 * rating; the full constructor copies ten arguments and sets the remaining fields itself.
 */
using System;
using System.Runtime.Serialization.Formatters.Soap;

namespace Spider.Components
{
	public class PacketInfo
	{
		public string strTitle;
		public string strSize;	
		public string strPack;	
		public string strDownloads;
		public string strServer; 
		public string strChannel;
		public string strNetwork;
		public DateTime firstSeen;
		public DateTime lastSeen;
		public string strType;
		public string strMaxSpeed;
		public string strMinSpeed;
		public string strRecord;
		public int intRating;

		/// <summary>
		/// Leaves every string null, both times at DateTime.MinValue and the rating zero.
		/// </summary>
		public PacketInfo(){}

		public PacketInfo(string title,string size,string pack,string downloads,string user,string channel,string network,
			string max,string min,string record)
		{
			this.strTitle= title;
			this.strSize = size;
			this.strPack = pack;
			this.strDownloads = downloads;
			// The user argument is stored as the server.
			this.strServer = user;
			this.strChannel = channel;
			this.strNetwork = network;
			this.firstSeen = System.DateTime.MinValue;
			this.lastSeen = System.DateTime.MinValue;
			this.strType = "";
			this.strMaxSpeed = max;
			this.strMinSpeed = min;
			this.strRecord = record;
			this.intRating = 0;
		}
	}
}
