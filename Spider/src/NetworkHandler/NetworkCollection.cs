/*
 * Keeps Network objects in an ordered list and sets each network's Index to its position, so Index
 * always matches where the network sits. Add and Insert go through OnAdded, and both Remove
 * overloads go through OnDeleted; each renumbers from the changed position and then raises its
 * event. Clear raises NetworksClearing before emptying the list and NetworksCleared after. Event
 * subscriptions are kept in private handler fields that the On methods invoke.
 */
using System;
using System.Collections;

namespace NetworkHandler
{
	public class NetworkCollection : IEnumerable
	{
		/// <summary>
		/// Holds Network objects in insertion order; readers cast or use as on each element.
		/// </summary>
		private System.Collections.ArrayList networks;
		private CollectionClear clearedHandler;
		private CollectionClear clearingHandler;
		private CollectionChange removedHandler;
		private CollectionChange addedHandler;
		/// <summary>
		/// The accessors are synchronized, so concurrent subscriptions lock on this instance while
		/// the delegate chain is combined or removed.
		/// </summary>
		public event CollectionClear NetworksCleared {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				clearedHandler = (CollectionClear) System.Delegate.Combine(clearedHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				clearedHandler = (CollectionClear) System.Delegate.Remove(clearedHandler, value);
			}
		}
		public event CollectionClear NetworksClearing {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				clearingHandler = (CollectionClear) System.Delegate.Combine(clearingHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				clearingHandler = (CollectionClear) System.Delegate.Remove(clearingHandler, value);
			}
		}
		public event CollectionChange NetworkRemoved {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				removedHandler = (CollectionChange) System.Delegate.Combine(removedHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				removedHandler = (CollectionChange) System.Delegate.Remove(removedHandler, value);
			}
		}
		public event CollectionChange NetworkAdded {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				addedHandler = (CollectionChange) System.Delegate.Combine(addedHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				addedHandler = (CollectionChange) System.Delegate.Remove(addedHandler, value);
			}
		}
		
		public NetworkCollection()
		{
			networks = new System.Collections.ArrayList();
		}
		
		public void Add(Network network) {
			networks.Add(network);
			// The new network is last, so Count - 1 is its index; adding to a list of 3 gives
			// index 3.
			OnAdded(networks.Count - 1, network);
		}
		/// <summary>
		/// Adds one at a time, so NetworkAdded fires once per element.
		/// </summary>
		public void AddRange(Network[] values) {
			foreach(Network network in values) {
				Add(network);
			}
		}
		public void Remove(Network network) {
			// The index must be read before removal; a network not in the list gives -1, Remove
			// leaves the list unchanged, and NetworkRemoved still fires with -1.
			int index = networks.IndexOf(network);
			networks.Remove(network);
			OnDeleted(index, network);
		}
		public void Remove(int index) {
			// The network is read first so the event can report it; an index out of range throws
			// here before anything changes.
			Network curNetwork = (Network)networks[index];
			networks.RemoveAt(index);
			OnDeleted(index, curNetwork);
		}
		public void Clear() {
			// Listeners of NetworksClearing still see every network; the removed networks keep
			// their old Index values.
			OnCollectionClearing();
			networks.Clear();
			OnCollectionClear();
		}
		public int Count {
			get {
				return networks.Count;
			}
		}
		public void Insert(int index, Network network) {
			networks.Insert(index, network);
			OnAdded(index, network);
		}
		public Network this[int index] {
			get {
				// A non-Network element gives null, not an exception.
				return networks[index] as Network;
			}
		}
		public Network this[string network] {
			get {
				foreach(Network curNetwork in networks) {
					// Both names are upper-cased, so matching ignores case, and the first match
					// wins; no match returns null.
					if (curNetwork.Name.ToUpper() == network.ToUpper()) {
						return curNetwork;
					}
				}
				return null;
			}
		}
		public int IndexOf(Network network) {
			return networks.IndexOf(network);
		}
		/// <summary>
		/// Adding or removing while enumerating makes the enumerator throw on its next step.
		/// </summary>
		public IEnumerator GetEnumerator() {
			return networks.GetEnumerator();
		}
		private void OnAdded(int index, Network network) {
			// The networks from the changed position on are numbered again, so each Index stays its
			// position after Add or Insert.
			for(int i = index; i < networks.Count; i++)
				((Network)networks[i]).Index = i;
			if (addedHandler != null) {
				addedHandler(index, network);
			}
		}
		private void OnDeleted(int index, Network network) {
			// The networks behind a removed one move up a place; a network not found (-1) moves none.
			for(int i = index; i >= 0 && i < networks.Count; i++)
				((Network)networks[i]).Index = i;
			if (removedHandler != null) {
				removedHandler(index, network);
			}
		}
		private void OnCollectionClearing() {
			if (clearingHandler != null)
				clearingHandler();
		}
		private void OnCollectionClear() {
			if (clearedHandler != null)
				clearedHandler();
		}
	}
}
