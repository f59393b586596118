namespace DownloadHandler
{
	public delegate void HistoryEventHandler(History history);
	public delegate void QueueEventHandler(Queue queue);

	/// <summary>
	/// Who serves a transfer; its name is what Queues.xml and History.xml store as Type.
	/// </summary>
	public enum SERVER_TYPE
	{
		XDCC,
		FSERVE
	}
}
