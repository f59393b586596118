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
}
