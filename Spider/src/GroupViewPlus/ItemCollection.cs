/*
 * Keeps an ordered list of Item objects whose Index always equals their list position. Adding
 * appends at the end and raises ItemAdded with the new position. Removing renumbers the remaining
 * items, then raises ItemRemoved with the removed item's old position.
 */
using System;
using System.Collections;
namespace GroupViewPlus {
	public class ItemCollection : IEnumerable {
		public event ItemEventHandler ItemAdded;
		public event ItemEventHandler ItemRemoved;
		public int Count {
			get { return _items.Count; }
		}
		public Item this[int index] {
			get { return _items[index] as Item; }
		}
		public Item this[string text] {
			get {
				// Linear search that returns the first item whose Text matches exactly, or null if
				// none does.
				foreach (Item item in _items)
					if (item.Text == text)
						return item;
				return null;
			}
		}
		public ItemCollection() {
			_items = new ArrayList();
		}
		public void Add(Item item) {
			int index = _items.Count;
			item.Index = index;
			_items.Add(item);
			if (ItemAdded != null)
				ItemAdded(index);
		}
		public void AddRange(Item[] values) {
			for (int i = 0; i < values.Length; i++) {
				//Add one item to the end of the list
				int index = _items.Count;
				values[i].Index = index;
				_items.Add(values[i]);
				if (ItemAdded != null)
					ItemAdded(index);
			}
		}
		public void Remove(Item item) {
			_items.Remove(item);
			// The removed item is no longer in the list, so renumbering skips it and item.Index
			// keeps its old position; for example, removing the third item reports 2.
			AssignIndicies();
			if (ItemRemoved != null)
				ItemRemoved(item.Index);
		}
		public void RemoveAt(int index) {
			Item item = (Item)_items[index];
			_items.RemoveAt(index);
			AssignIndicies();
			if (ItemRemoved != null)
				ItemRemoved(item.Index);
		}
		public IEnumerator GetEnumerator() {
			return _items.GetEnumerator();
		}
		/// <summary>
		/// Raises no event and leaves the removed items' Index values unchanged.
		/// </summary>
		public void Clear() {
			_items.Clear();
		}
		public int IndexOf(Item item) {
			return _items.IndexOf(item);
		}

		private void AssignIndicies() {
			for (int i = 0; i < _items.Count; i++) {
				Item item = (Item)_items[i];
				item.Index = i;
			}
		}

		private ArrayList _items;
	}
}
