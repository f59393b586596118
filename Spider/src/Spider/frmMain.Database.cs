namespace Spider
{
	/// <summary>
	/// The packet database: the main window's DatabaseManager, which the bots, search and filter
	/// parts hand their packets to.
	/// </summary>
	public partial class frmMain
	{
		#region Packet database
		private DatabaseManager dbm;

		private void InitializeDatabase()
		{
			dbm = new DatabaseManager();
		}
		#endregion
	}
}
