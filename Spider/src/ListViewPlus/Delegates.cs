/*
 * Callback shape a list view uses to report an item with its sender.
 */
namespace ListViewPlus
{
	public delegate void ListViewItemEventHandler(object sender, ListViewItemEventArgs e);
}
