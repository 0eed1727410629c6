/*
 * Recycles request batches through a last-in-first-out free list linked by NextInPool. Get reuses
 * the most recently released batch or creates one, and always initializes it. Release resets a
 * batch before pushing it.
 */
namespace Containers
{
    internal class RequestBatchPool
    {
        private RequestBatch freedHead;

        public RequestBatchPool()
        {
        }

        public RequestBatch Get(SeizeRequest seizeRequest)
        {
            RequestBatch retData;
            if (freedHead == null)
            {
                retData = new RequestBatch();
            }
            else
            {
                retData      = freedHead;
                freedHead    = retData.NextInPool;
                // Unlinking keeps a handed-out batch from pointing into the free list.
                retData.NextInPool = null;
            }

            retData.Initialize(seizeRequest);
            return retData;
        }

        public RequestBatch A(SeizeRequest seizeRequest) => Get(seizeRequest);

        public void Release(RequestBatch batch)
        {
            batch.Reset();
            batch.NextInPool = freedHead;
            freedHead        = batch;
        }
    }
}
