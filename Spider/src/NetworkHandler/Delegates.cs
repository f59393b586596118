/*
 * Callback shapes for the network side. Each one carries the channel, user, notice or network it
 * concerns, the argument-less ones mark a list being or having been cleared, and CollectionChange
 * adds the index.
 */
namespace NetworkHandler
{
	public delegate void ChannelUpdateEventHandler(Channel channel);
	public delegate void ChannelEventHandler(Channel channel);
	public delegate void ChannelsClearingEventHandler();
	public delegate void ChannelsClearedEventHandler();
	public delegate void UserEventHandler(User user);
	public delegate void UsersClearingEventHandler();
	public delegate void UsersClearedEventHandler();
	public delegate void NoticeEventHandler(Notice notice);
	public delegate void NoticeClearEventHandler();
	public delegate void CollectionClear();
	public delegate void CollectionChange(int index, Network network);
}
