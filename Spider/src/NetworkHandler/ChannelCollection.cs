/*
 * Keeps an ordered list of Channel objects and raises events whenever channels are added, removed
 * or cleared.
 */
using System;
using System.Collections;
namespace NetworkHandler
{
	public class ChannelCollection : System.Collections.IEnumerable
	{
		public ChannelCollection()
		{
			channels = new System.Collections.ArrayList();
		}
		#region Channel Collection
		private System.Collections.ArrayList channels;
		public int Count
		{
			get{return channels.Count;}
		}
		public Channel this[int index] 
		{
			get
			{
				return channels[index] as Channel;
			}
		}
		/// <summary>
		/// Linear search comparing upper-cased names, so "#Test" finds "#test"; returns the first
		/// match, or null when none matches.
		/// </summary>
		public Channel this[string channel]
		{
			get
			{
				foreach(Channel objTemp in channels)
				{
					if(objTemp.Name.ToUpper() == channel.ToUpper())
					{
						return objTemp;
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Duplicates are not checked, so the same name can be added twice, and the string indexer
		/// will only ever find the first copy.
		/// </summary>
		public void Add(Channel channel)
		{
			this.channels.Add(channel);
			if(this.OnChannelAdded != null)
				this.OnChannelAdded(channel);
		}
		public void Remove(Channel channel)
		{
			// ArrayList.Remove does nothing when the channel is absent, yet OnChannelRemoved is
			// still raised.
			this.channels.Remove(channel);
			if(this.OnChannelRemoved != null)
				this.OnChannelRemoved(channel);
		}
		public void RemoveAt(int index)
		{
			// The channel is read before it is removed so the event handler receives the removed
			// item.
			Channel objTemp = (Channel)this.channels[index];
			this.channels.RemoveAt(index);
			if(this.OnChannelRemoved != null)
				this.OnChannelRemoved(objTemp);
		}
		public void Clear()
		{
			// OnChannelsClearing fires before the list empties and OnChannelsCleared after; no
			// per-channel OnChannelRemoved is raised.
			if(this.OnChannelsClearing != null)
				OnChannelsClearing();
			channels.Clear();
			if(this.OnChannelsCleared != null)
				this.OnChannelsCleared();
			
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			// The ArrayList enumerator throws if the collection is changed during a foreach over
			// it.
			return channels.GetEnumerator();
		}
		#endregion
		#region Channel Events
		public event ChannelEventHandler OnChannelAdded;
		public event ChannelEventHandler OnChannelRemoved;
		public event ChannelsClearingEventHandler OnChannelsClearing;
		public event ChannelsClearedEventHandler OnChannelsCleared;
		#endregion
	}
}
