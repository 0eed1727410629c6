using App.Facility;
using App.Model;

namespace App.Elements
{
    /// <summary>
    /// The rest of ObjectReferenceProperty: the object the name refers to, looked up in the model
    /// each time the value compiles.
    /// </summary>
    internal partial class ObjectReferenceProperty
    {
        private AttachedObjectType referencedElement;

        /// <summary>
        /// Checks the value and finds the object it names; null when the name is empty (and not
        /// required) or names an object of the model, else the message to show.
        /// </summary>
        public override string CompileValue()
        {
            referencedElement = null;
            string error = base.CompileValue();
            if (error != null || string.IsNullOrWhiteSpace(HXJ))
                return error;
            referencedElement = HXm?.FindElement2(HXJ.Trim());
            return referencedElement == null ? global::AddInContexts.ResourceStrings.nx() : null;
        }

        /// <summary>
        /// The object the value names, or null when the value is empty or named no object when it
        /// last compiled.
        /// </summary>
        public AttachedObjectType GetReferencedElement()
        {
            return referencedElement;
        }
    }
}
