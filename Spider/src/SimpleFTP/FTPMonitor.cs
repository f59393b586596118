namespace SimpleFTP
{
	/// <summary>
	/// The monitor a data transfer's state object points back to; DataStateObject only holds it.
	/// </summary>
	public class FTPMonitor
	{
	}
}
