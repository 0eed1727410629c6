using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace Dorvetec.Utils
{
    /// <summary>
    /// Extends <see cref="CategoryAttribute"/> by allowing the user to easily use localized categories for elements of a property's UI (e.g. property
    /// grid).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    [Obfuscation(Exclude = true)]
    internal class LocalizedCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Resource class whose ResourceManager supplies the translated category names.
        /// </summary>
        private readonly Type _resourceType;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedCategoryAttribute"/> class.
        /// </summary>
        /// <param name="ResourceType">
        /// The type of the <see cref="ResourceManager"/> to use.
        /// </param>
        /// <param name="Category">
        /// The default (english) category.
        /// </param>
        public LocalizedCategoryAttribute(Type ResourceType, string Category)
            : base(Category)
        {
            this._resourceType = ResourceType;
        }

        /// <summary>
        /// Gets the localized string.
        /// </summary>
        /// <param name="value">
        /// The key (in the resource file).
        /// </param>
        /// <returns>
        /// The localized string.
        /// </returns>
        protected override string GetLocalizedString(string value)
        {
            // A new ResourceManager is built on every lookup. If the resources have no entry for
            // the key, the key itself is shown, which is the English category.
            return new ResourceManager(this._resourceType)?.GetString(value) ?? value;
        }
    }

    /// <summary>
    /// Property grid helper, indicating that the property at hand should use a custom, static format format.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class CustomDisplayFormatHintAttribute : Attribute
    {
    }
}
