using System.Collections.Generic;

namespace WelvaZo.Core
{
	/// <summary>
	/// List base class of the project's list types, with a few convenience methods.
	/// </summary>
	public class ListEx<T> : List<T>
	{
		public ListEx() : base()
		{
		}

		public ListEx(int aCapacity)
			: base(aCapacity)
		{
		}

		public bool IsEmpty()
		{
			return Count == 0;
		}

		// first and last items; the list must not be empty
		public T First()
		{
			return this[0];
		}

		public T Last()
		{
			return this[Count - 1];
		}
	}
}
