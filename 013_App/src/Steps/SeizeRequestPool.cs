/*
 * Keeps a free list of CollectionSearch objects so they can be reused rather than allocated anew.
 * Acquire takes the head of the list, or creates an object when the list is empty, and fills it
 * through Initialize. Release resets an object and pushes it back on the head. The list is
 * threaded through each object's NextInPool field, so the pool needs no collection of its own.
 */
namespace Steps
{
    class SeizeRequestPool
    {
        /// <summary>
        /// Head of the free list; null means no object is waiting, and each pooled object's
        /// NextInPool points to the next free one.
        /// </summary>
        private CollectionSearch freeRequests;
        public SeizeRequestPool()
        {

        }
        public CollectionSearch Acquire(App.Tokens.TokenRunSpace token, App.Storage.EnumPropertyItem enumValue1, App.Storage.EnumPropertyItem enumValue2, App.Storage.ExpressionProperty expression1, App.Storage.ExpressionProperty expression2, App.Facility.StateReference state1, App.Storage.ExpressionProperty expression3, App.Storage.ExpressionProperty expression4, App.Storage.ExpressionProperty expression5, App.Facility.StateReference state2, App.Facility.StateReference state3, App.Storage.BooleanProperty flag, App.Storage.EntityTypeProperty entityType, App.Properties.ObjectNameProperty objectName, App.Expressions2.ViewBinding viewBinding, App.Storage.EnumPropertyItem enumValue3, App.Elements.ObjectReferenceProperty objectReference1, App.Facility.StateReference state4, App.Tables.CellReferenceEvaluator cellReference, App.Storage.EnumPropertyItem enumValue4, App.Storage.EnumPropertyItem enumValue5, App.Expressions2.DocumentView documentView, App.Definitions.ListProperty list, App.Facility.NodeNameProperty nodeName, App.Elements.ObjectReferenceProperty objectReference2, App.Storage.EnumPropertyItem enumValue6, App.Elements.ObjectReferenceProperty objectReference3)
        {
            CollectionSearch request;
            if(this.freeRequests == null)
            {
                request = new CollectionSearch();
            }
            else
            {
                // Unlinks the head and clears its NextInPool, so an object that has been handed
                // out holds no link into the free list.
                request = this.freeRequests;
                this.freeRequests = request.NextInPool;
                request.NextInPool = null;
            }
            request.Initialize(token, enumValue1, enumValue2, expression1, expression2, state1, expression3, expression4, expression5, state2, state3, flag, entityType, objectName, viewBinding, enumValue3, objectReference1, state4, cellReference, enumValue4, enumValue5, documentView, list, nodeName, objectReference2, enumValue6, objectReference3);
            return request;
        }
        public void Release(CollectionSearch request)
        {
            request.Reset();
            request.NextInPool = this.freeRequests;
            this.freeRequests = request;
        }
    }
}
