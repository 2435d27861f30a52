/*
 * Wraps an array of herd entries, each holding a dairy name, herd code and path, as a non-generic
 * list that callers read by index or by enumeration. The constructor keeps the caller's array
 * itself, so writes through the indexer change that same array. Entries sort by dairy name and
 * display as the name followed by the code in parentheses.
 */
using System;
using System.Collections;

namespace CowCardAxim {
	public class HerdSelectorItem : IComparable {
		private string dairyname = "";
		private string herdcode = "";
		private string path = "";

		public HerdSelectorItem(string dairyname, string herdcode, string path) {
			this.dairyname = dairyname;
			this.herdcode = herdcode;
			this.path = path;
		}

		public string DairyName {
			get { 
				return this.dairyname; 
			}
		}
		public string Herdcode {
			get { 
				return this.herdcode; 
			}
		}
		public string Path {
			get {
				return this.path;
			}
		}

		/// <summary>
		/// For dairy name "Hill" and herd code "12", this gives "Hill (12)".
		/// </summary>
		public override string ToString() {
			return this.DairyName + " (" + this.herdcode + ")";
		}

		/// <summary>
		/// Orders by dairy name alone, so entries from different herds with the same name compare
		/// as equal; any object of another type also gives 0.
		/// </summary>
		public int CompareTo(object obj) {
			if (obj is HerdSelectorItem) {
				return this.DairyName.CompareTo(((HerdSelectorItem)obj).DairyName);
			} else return 0;
		}
				
	}

	public class HerdGridModel:IList {
		private HerdSelectorItem[] herds;
		
		public HerdGridModel(HerdSelectorItem[] herds) {
			this.herds = herds;
		}

		
		public void CopyTo(Array array, int index) {
			throw new Exception("Not Implemented");
		}

		public int Add(object o) {
			throw new Exception("Not Implemented");
		}

		public void Clear() {
			throw new Exception("Not Implemented");
		}

		public int Count {
			get {
				return this.herds.Length;
			}
		}

		public bool Contains(object value) {
			throw new Exception("Not Implemented");
		}

		public int IndexOf(object value) {
			throw new Exception("Not Implemented");
		}

		public void Insert(int index, object value) {
			throw new Exception("Not Implemented");
		}

		public bool IsFixedSize {
			get {
				return false;
			}
		}

		public bool IsReadOnly {
			get {
				return false;
			}
		}

		public bool IsSynchronized {
			get {
				return false;
			}
		}

		public object SyncRoot {
			get {
				return this;
			}
		}

		/// <summary>
		/// Index -1 reads as null and a write to it is ignored, so an index of -1 passes through
		/// without an exception.
		/// </summary>
		public object this[int index] {
			get {
				if(index == -1) { return null; }
				return this.herds[index];
			}
			set {
				if(index == -1) { return; }
				// The cast throws InvalidCastException if the value is not a HerdSelectorItem.
				this.herds[index] = (HerdSelectorItem)value;
			}
		}

		public IEnumerator GetEnumerator() {
			return this.herds.GetEnumerator();
		}

		public void Remove(object value) {
			throw new Exception("Not Implemented");
		}

		public void RemoveAt(int index) {
		}
	}

}
