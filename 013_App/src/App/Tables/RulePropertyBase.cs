/*
 * Abstract grid object that reports error-list details and rule defaults on behalf of one stored
 * property instance. Callers set that property with IsPropertyIncluded; until then every accessor
 * below returns null. The error-list type and name come from an object picked by
 * GetErrorListObject, the prefix from the property's display name, and default-value overrides
 * from the property itself when it implements IRulePropertySource.
 */
using System.Linq;

using App.Model; using PropertyGrid;
using App.Memory;
using App.Bindings;

namespace App.Tables
{
    internal abstract class RulePropertyBase : ObjectInstance, IErrorListItem
    {
        #region Private Member
        /// <summary>
        /// Stays null until IsPropertyIncluded is called.
        /// </summary>
        private PropertyInstance currentProperty;
        #endregion
        public RulePropertyBase(PropertyGridContext context,string name) : base(context,name) { }
        #region Property Accessors
        /// <summary>
        /// Gets the current property instance
        /// </summary>
        public PropertyInstance GetCurrentProperty()
        {
            return (currentProperty);
        }
        /// <summary>
        /// Sets the current property instance
        /// </summary>
        public void IsPropertyIncluded(PropertyInstance property)
        {
            // Passing null clears it, so the error-list accessors and prefix then return null.
            currentProperty = property;
        }
        /// <summary>
        /// fetch the error list data from parent context instance
        /// </summary>
        private global::PropertyGrid.IGridObject GetErrorListObject()
        {
            // Prefers the BW() result itself when its dvO member is set, and otherwise falls back
            // to its dvn member. The cast yields null if dvn is not an IGridObject.
            if (GetCurrentProperty()?.BW() != null)
            {
                if (GetCurrentProperty().BW().dvO != null)
                {
                    return (GetCurrentProperty().BW());
                }
                else
                {
                    return GetCurrentProperty().BW().dvn as global::PropertyGrid.IGridObject;
                }
            }
            else return null;
        }
        #endregion
        public override string GetDefaultValueOverrideFor(PropertyInstance property)
        {
            // Casting through object lets the interface check compile for any type. The result is
            // null when no property is set or it lacks IRulePropertySource.
            return ((object)GetCurrentProperty() as IRulePropertySource)?.GetDefaultValueOverrideForRuleProperty(property);
        }
        /// <summary>
        /// Type and name are null when no error-list object is found.
        /// </summary>
        public string ErrorListObjectType => GetErrorListObject()?.GetGridObjectClassName();

        public string ErrorListObjectName => GetErrorListObject()?.GetGridObjectInstanceName();

        public string PropertyNamePrefix => GetCurrentProperty()?.DisplayName;
    }
}
