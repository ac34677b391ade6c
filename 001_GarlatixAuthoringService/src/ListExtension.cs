/*
 * Extension methods that let a SynchronizedCollection act as a first-in, first-out queue: Enqueue
 * appends at the end, and TryDequeue takes the first item.
 */
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.AuthoringService
{
	//シークエンシャルキューのようにコレクションを扱うための拡張メソッド
	public static class ListExtension
	{
		public static void Enqueue<T>(this SynchronizedCollection<T> collection, T item)
		{
			collection.Add(item);
		}
		public static bool TryDequeue<T>(this SynchronizedCollection<T> collection, out T item)
		{
			// Holding SyncRoot makes the read and the removal one step, so two threads calling
			// TryDequeue cannot both take the same item.
			lock (collection.SyncRoot)
			{
				item = collection.FirstOrDefault();
				if (item != null)
				{
					collection.Remove(item);
					return true;
				}
			}
			return false;
		}
	}
}
