/*
 * A queue that, after each Enqueue, drops the oldest items until Count is at most size.
 */
using System.Collections.Generic;

public class FixedSizedQueue<T> : Queue<T> {

	public int size { get; private set; }

	public FixedSizedQueue(int size){
		this.size = size;
	}

	public new void Enqueue(T item){
		base.Enqueue(item);
		while(Count > size){
			base.Dequeue();
		}
	}
}
