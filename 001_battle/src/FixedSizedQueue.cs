using System.Collections.Generic;

/// <summary>
/// A queue that keeps at most limit items: each Enqueue past the limit drops the oldest one.
/// </summary>
public class FixedSizedQueue<T> : Queue<T>
{
	public int limit;

	public FixedSizedQueue(int limit)
	{
		this.limit = limit;
	}

	public new void Enqueue(T item)
	{
		base.Enqueue(item);
		while (Count > limit)
			Dequeue();
	}
}
