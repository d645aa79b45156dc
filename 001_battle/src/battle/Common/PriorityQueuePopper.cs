/*
 * A singly linked list kept sorted by ascending priority. Pushing walks the list to insert in
 * order, so it costs O(n). PopHead takes the lowest priority from the front.
 */
using System.Collections.Generic;

namespace battle.Common
{
    public class PriorityQueue<T>
    {       
        public PriorityQueueEntry<T> head = null;

        public PriorityQueue()
        {            
        }

        public void PushByAscendingPriority(T item, int priority)
        {
            PriorityQueueEntry<T> pushItem = new PriorityQueueEntry<T>(item, priority);

            // An item whose priority equals the head's goes in front of it. The loop below does
            // the same deeper in the list, so among equal priorities the newest item pops first.
            if (head == null || pushItem.priority <= head.priority)
            {
                pushItem.next = head;
                head = pushItem;
            }
            else
            {
                PriorityQueueEntry<T> entry = head;

                // Stops at the first entry whose successor has a priority greater than or equal to
                // the new one, and inserts the new entry after it.
                while (entry.next != null && entry.next.priority < pushItem.priority)
                {
                    entry = entry.next;
                }

                pushItem.next = entry.next;
                entry.next = pushItem;
            }
        }

        /// <summary>
        /// The queue must not be empty: with head null, reading head.next throws a
        /// NullReferenceException.
        /// </summary>
        public PriorityQueueEntry<T> PopHead()
        {
            PriorityQueueEntry<T> result = head;
            head = head.next;
            return result;
        }
    }

    public sealed class PriorityQueueEntry<T>
    {
        public T data;
        public int priority;
        public PriorityQueueEntry<T> next = null;

        public PriorityQueueEntry(T data, int priority)
        {
            this.data = data;
            this.priority = priority;
        }
    }


}
