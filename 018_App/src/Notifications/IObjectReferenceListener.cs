namespace Notifications
{
    /// <summary>
    /// Interface that is used to collect references for an object.
    /// </summary>
    /// <remarks>
    /// This interface is used by all objects that can reference other objects, to register any referenced objects
    /// as being referenced.  An implementation of this interface is passed to an object when it's CollectReferencedObjects()
    /// method is called.
    /// When the referenced object is being changed, it will check which objects have registered themselves as
    /// referencing it and let them know that it is being renamed or deleted.
    /// </remarks>
    public interface IObjectReferenceListener
    {
        /// <summary>
        /// Registers one referenced definition with the collector.
        /// </summary>
        void ObjectReferenced(App.Processing.FacilityModel pReferencedObject);
    }
}
