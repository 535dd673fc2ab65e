// Stand-in for TNet's List<T> (library absent): a growable array with an exposed buffer and size.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TNet
{
	/// <summary>
	/// Growable array whose buffer and size are public, so loops can read the buffer directly.
	/// </summary>

	public class List<T> : IEnumerable<T>, IList
	{
		/// <summary>
		/// Comparison used by Sort.
		/// </summary>

		public delegate int CompareFunc (T left, T right);

		/// <summary>
		/// Items; only the first 'size' entries are valid. May be null when empty.
		/// </summary>

		public T[] buffer;

		/// <summary>
		/// Number of valid entries in the buffer.
		/// </summary>

		public int size = 0;

		/// <summary>
		/// Same as size.
		/// </summary>

		public int Count { get { return size; } }

		public T this[int i]
		{
			get { if (i < 0 || i >= size) throw new ArgumentOutOfRangeException("i"); return buffer[i]; }
			set { if (i < 0 || i >= size) throw new ArgumentOutOfRangeException("i"); buffer[i] = value; }
		}

		void Grow (int need)
		{
			if (buffer != null && buffer.Length >= need) return;
			int len = (buffer == null) ? 8 : buffer.Length * 2;
			if (len < need) len = need;
			T[] nb = new T[len];
			if (buffer != null && size > 0) Array.Copy(buffer, nb, size);
			buffer = nb;
		}

		/// <summary>
		/// Add an item to the end.
		/// </summary>

		public void Add (T item) { Grow(size + 1); buffer[size++] = item; }

		/// <summary>
		/// Add an item; with 'unique' set, only when it is not in the list yet.
		/// </summary>

		public void Add (T item, bool unique) { if (!unique || !Contains(item)) Add(item); }

		/// <summary>
		/// Insert an item at the specified index (clamped to the list).
		/// </summary>

		public void Insert (int index, T item)
		{
			if (index < 0) index = 0;
			if (index >= size) { Add(item); return; }
			Grow(size + 1);
			Array.Copy(buffer, index, buffer, index + 1, size - index);
			buffer[index] = item;
			++size;
		}

		public bool Contains (T item) { return IndexOf(item) != -1; }

		public int IndexOf (T item)
		{
			EqualityComparer<T> cmp = EqualityComparer<T>.Default;
			for (int i = 0; i < size; ++i) if (cmp.Equals(buffer[i], item)) return i;
			return -1;
		}

		/// <summary>
		/// Remove the first occurrence of the item.
		/// </summary>

		public bool Remove (T item)
		{
			int index = IndexOf(item);
			if (index == -1) return false;
			RemoveAt(index);
			return true;
		}

		public void RemoveAt (int index)
		{
			if (index < 0 || index >= size) return;
			--size;
			if (index < size) Array.Copy(buffer, index + 1, buffer, index, size - index);
			buffer[size] = default(T);
		}

		/// <summary>
		/// Remove and return the last item.
		/// </summary>

		public T Pop ()
		{
			if (size == 0) return default(T);
			T item = buffer[--size];
			buffer[size] = default(T);
			return item;
		}

		/// <summary>
		/// Forget the items but keep the buffer.
		/// </summary>

		public void Clear () { if (buffer != null && size > 0) Array.Clear(buffer, 0, size); size = 0; }

		/// <summary>
		/// Copy of the valid entries.
		/// </summary>

		public T[] ToArray ()
		{
			T[] arr = new T[size];
			if (size > 0) Array.Copy(buffer, arr, size);
			return arr;
		}

		/// <summary>
		/// Stable sort (equal items keep their order).
		/// </summary>

		public void Sort (CompareFunc comparer)
		{
			for (int i = 1; i < size; ++i)
			{
				T item = buffer[i];
				int b = i - 1;
				while (b >= 0 && comparer(buffer[b], item) > 0) { buffer[b + 1] = buffer[b]; --b; }
				buffer[b + 1] = item;
			}
		}

		public IEnumerator<T> GetEnumerator () { for (int i = 0; i < size; ++i) yield return buffer[i]; }
		IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator(); }

		// IList lets serialization and conversions fill a list of a type known only at run time.
		int IList.Add (object value) { Add((T)value); return size - 1; }
		bool IList.Contains (object value) { return value is T && Contains((T)value); }
		int IList.IndexOf (object value) { return (value is T) ? IndexOf((T)value) : -1; }
		void IList.Insert (int index, object value) { Insert(index, (T)value); }
		void IList.Remove (object value) { if (value is T) Remove((T)value); }
		object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		void ICollection.CopyTo (Array array, int index) { if (size > 0) Array.Copy(buffer, 0, array, index, size); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
	}
}
