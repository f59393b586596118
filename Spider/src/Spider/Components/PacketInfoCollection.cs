/*
 * Wraps an ArrayList of PacketInfo items with append, count, read-only indexing and enumeration in
 * insertion order.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Soap;

namespace Spider.Components
{
	public class PacketInfoCollection  : IEnumerable
	{
		ArrayList packets;
		public PacketInfo this[int index]     
		{       
			get        
			{                  
				// An out-of-range index throws from ArrayList; a stored null yields null.
				return packets[index] as PacketInfo;
			}       
		}     
		public int Count
		{
			get
			{
				return(packets.Count);
			}
		}
		public PacketInfoCollection()
		{
			packets = new ArrayList();
		}

		public void Add(PacketInfo packet)
		{
			packets.Add(packet);
		}
		public IEnumerator GetEnumerator()
		{
			return packets.GetEnumerator();
		}

	}
}
