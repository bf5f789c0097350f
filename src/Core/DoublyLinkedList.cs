using System.Collections.Generic;

namespace WelvaZo.Core
{
	/// <summary>
	/// Doubly linked list of items.
	/// </summary>
	public class DoublyLinkedList<T> : LinkedList<T>
	{
	}
}
