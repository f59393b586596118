/*
 * Keeps an ordered list of Group objects for the view and tells listeners about changes through
 * events. Every add, insert and remove renumbers the groups from the changed position, so each
 * Group's Index matches its place in the list before GroupAdded or GroupRemoved fires.
 */
using System;

namespace GroupViewPlus
{
	/// <summary>
	/// Summary description for GroupCollection.
	/// </summary>
	public class GroupCollection:System.Collections.IEnumerable
	{


		private System.Collections.ArrayList _groups;

		public event CollectionClear GroupCleared;
		public event CollectionClear GroupClearing;
		public event CollectionChange GroupRemoved;
		public event CollectionChange GroupAdded;

		public GroupCollection()
		{
			_groups = new System.Collections.ArrayList();
		}

		public void Add(Group group)
		{
			_groups.Add(group);
			OnAdded(_groups.Count - 1, group);
		}

		public void AddRange(Group[] values)
		{
			// Each group is added on its own, so GroupAdded fires once per group in array order.
			foreach (Group group in values)
			{
				this.Add(group);
			}
		}

		public void Remove(Group group)
		{
			int index = _groups.IndexOf(group);
			// A group that is not present is not removed, so GroupRemoved does not fire.
			if (index == -1) return;
			_groups.Remove(group);
			OnDeleted(index, group);
		}

		public void Remove(int index)
		{
			// An index out of range throws from the ArrayList before anything is removed or any
			// event fires.
			Group group = (Group) _groups[index];
			_groups.RemoveAt(index);
			OnDeleted(index, group);
		}

		public void Clear()
		{
			// GroupClearing fires while the groups are still present and GroupCleared after they
			// are gone; neither carries the removed groups.
			this.OnCollectionClearing();
			_groups.Clear();
			OnCollectionClear();
		}

		public int Count
		{
			get
			{
				return _groups.Count;
			}
		}

		public void Insert(int index, Group group)
		{
			// Inserting at 1 into three groups shifts the old groups at 1 and 2 to Index 2 and 3.
			_groups.Insert(index, group);
			OnAdded(index, group);
		}

		public Group this[int index]
		{
			get
			{
				return _groups[index] as Group;
			}
		}

        public Group this[string text]
        {
            get
            {
                // Returns the first group whose Text matches, or null when none does.
                foreach (Group group in _groups)
                    if (group.Text == text)
                        return group;
                return null;
            }
        }

		public int IndexOf(Group group)
		{
			return _groups.IndexOf(group);
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return _groups.GetEnumerator();
		}

		private void OnAdded(int index, Group group)
		{
			// The added group and every group after it get their position as Index.
			for (int i = index; i < _groups.Count; i++)
				((Group) _groups[i]).Index = i;
			if (this.GroupAdded != null)
				this.GroupAdded(index, group);
		}

		private void OnDeleted(int index, Group group)
		{
			// The groups after the removed one move up a place.
			for (int i = index; i < _groups.Count; i++)
				((Group) _groups[i]).Index = i;
			if (this.GroupRemoved != null)
				this.GroupRemoved(index, group);
		}

		private void OnCollectionClearing()
		{
			if (this.GroupClearing != null)
				this.GroupClearing();
		}

		private void OnCollectionClear()
		{
			if (this.GroupCleared != null)
				this.GroupCleared();
		}
	}
}
