using System;
using System.Collections.Generic;
using System.Linq;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// A realization of a queue used to decide, which action to take first 
    /// </summary>
    class RequestQueue
    {

        //Queue structure containing all requests
        Queue<Disk> requestsQueue;

        /// <summary>
        /// Instance constructor
        /// </summary>
        public RequestQueue()
        {
            // Blocking producer/consumer queue: Push adds at the tail, and Pull blocks until an
            // item exists.
            requestsQueue = new Queue<Disk>();
        }

        /// <summary>
        /// Locks the requests queue and push request by putting it at the end of the Queue 
        /// </summary>
        /// <param name="request"></param>
        public void Push(Disk request)
        {
            // Pulse wakes one thread blocked in Pull. It must be called while holding the same
            // lock object that Pull waits on.
            lock (requestsQueue)
            {
                //add the request, to the end of the queue
                requestsQueue.Enqueue(request);

                //call monitor for requestQueue
                System.Threading.Monitor.Pulse(requestsQueue);
            }
        }

        /// <summary>
        /// Locks the requests queue and pull request by getting it from the head of the Queue 
        /// </summary>
        /// <returns></returns>
        public Disk Pull()
        {
            lock (requestsQueue)
            {
                //wait until requestsQueue contains something
                while (requestsQueue.Count == 0)
                {
                    // Wait releases the lock while blocked and retakes it before returning. The
                    // loop re-checks the count after every wake.
                    System.Threading.Monitor.Wait(requestsQueue);
                }

                //get the next request and return it
                return requestsQueue.Dequeue();
            }
        }

        /// <summary>
        /// Checks whether queue contains a drive
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        public bool Contains(Disk drive)
        {
            return requestsQueue.Contains(drive);
        }

        /// <summary>
        /// Removes a specific drive out of queue
        /// </summary>
        /// <param name="drive"></param>
        public void Remove(Disk drive)
        {
            lock(requestsQueue)
            {
                // Rebuilds the queue without every entry equal to the drive, keeping the order of
                // the rest.
                List<Disk> remaining = requestsQueue.Where(item => item != drive).ToList();
                requestsQueue.Clear();
                foreach (Disk item in remaining)
                {
                    requestsQueue.Enqueue(item);
                }
            }
        }

        /// <summary>
        /// Checks wheter queue is empty
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            lock(requestsQueue)
            {
                // True only when the count is zero.
                return requestsQueue.Count() > 0 ? false : true;
            }
        }
    }
}
