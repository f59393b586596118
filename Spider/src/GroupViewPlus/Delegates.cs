/*
 * Callbacks for group-view changes: indexes, an item's old and new group, or a clear.
 */
namespace GroupViewPlus
{
	public delegate void GroupEventHandler(int index);
	public delegate void ItemEventHandler(int index);
	public delegate void ItemGroupChangeHandler(int index, int oldGroup, int newGroup);
	public delegate void CollectionClear();
	public delegate void CollectionChange(int index, Group group);
}
