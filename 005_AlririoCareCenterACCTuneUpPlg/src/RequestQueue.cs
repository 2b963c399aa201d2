/*
 * A blocking first-in, first-out queue that lets one thread hand Disk requests to another. Push,
 * Pull, Remove and IsEmpty all lock the inner Queue itself. Push pulses that monitor, so a Pull
 * waiting on an empty queue wakes up and takes the new item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    class RequestQueue
    {
        private Queue<Disk> requestsQueue;

        public RequestQueue()
        {
            requestsQueue = new Queue<Disk>();
        }

        public void Push(Disk request)
        {
            lock (requestsQueue)
            {
                requestsQueue.Enqueue(request);
                System.Threading.Monitor.Pulse(requestsQueue);
            }
        }

        public Disk Pull()
        {
            lock (requestsQueue)
            {
                // Loops rather than testing once, because a woken thread must recheck that an item
                // is still there before calling Dequeue; Wait releases the lock while blocked.
                while (requestsQueue.Count == 0)
                {
                    System.Threading.Monitor.Wait(requestsQueue);
                }

                return requestsQueue.Dequeue();
            }
        }

        public bool Contains(Disk drive)
        {
            return requestsQueue.Contains<Disk>(drive);
        }

        public void Remove(Disk drive)
        {
            lock (requestsQueue)
            {
                // Rebuilds the queue without the items for which item != drive is false, keeping
                // the rest in their original order. No pulse is needed because nothing is added.
                List<Disk> remaining = requestsQueue.Where(item => item != drive).ToList();
                requestsQueue.Clear();
                foreach (Disk item in remaining)
                {
                    requestsQueue.Enqueue(item);
                }
            }
        }

        public bool IsEmpty()
        {
            bool isEmpty = false;
            lock (requestsQueue)
            {
                isEmpty = requestsQueue.Count() == 0 ? true : false;
            }

            return isEmpty;

        }
    }
}
