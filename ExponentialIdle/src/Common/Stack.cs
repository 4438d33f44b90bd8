using System.Collections.Generic;

namespace ExponentialIdle.Common
{
	/// <summary>
	/// A last-in first-out stack whose Pop gives default(T) when it is empty, so a function
	/// popping an argument it was not given reads null instead of throwing.
	/// </summary>
	public class Stack<T>
	{
		private List<T> _items = new List<T>();

		public int Count => _items.Count;

		public void Push(T item)
		{
			_items.Add(item);
		}

		public T Pop()
		{
			if (_items.Count == 0)
				return default;

			var item = _items[_items.Count - 1];
			_items.RemoveAt(_items.Count - 1);
			return item;
		}
	}
}
