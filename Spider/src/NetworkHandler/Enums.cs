namespace NetworkHandler 
{
	/// <summary>
	/// Holds no members.
	/// </summary>
	public class Enums
	{
		public Enums()
		{
		}
	}

	/// <summary>
	/// Who a line of arrived data is meant for.
	/// </summary>
	public enum DATARECIEVER {NETWORK,CHANNEL,USER}
}
