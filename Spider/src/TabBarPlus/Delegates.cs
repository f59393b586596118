/*
 * Delegate types for tab events; each receives the index of the tab concerned.
 */
namespace TabBarPlus
{
	public delegate void TabEventHandler(int index);
	public delegate void TabCloseButtonClick(int index);
}
