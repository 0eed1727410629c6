using DevExpress.DashboardCommon;
using System.ComponentModel;
using System.Reflection;

namespace Dorvetec.Controls
{
    /// <summary>
    /// Dashboard designer metadata for the Sankey custom item: flows from a source to a target,
    /// each as wide as its weight; the display name, icon resource and description come from
    /// these attributes.
    /// </summary>
    [DisplayName("Sankey")]
    [Obfuscation(Exclude = true)]
    [CustomItemImage("Dorvetec.Controls.Resources.SankeyCustomItem.svg")]
    [CustomItemDescription("Create a Sankey diagram dashboard item and insert it into the dashboard.\n\nThe Sankey diagram shows flows from sources to targets, each as wide as its weight.")]
    class SankeyItemMetadata : CustomItemMetadata
    {
        #region Data Item definition
        /// <summary>
        /// Each property is a data item slot shown in the designer; values are stored through the
        /// base class by property name, so nameof keeps the key tied to the property.
        /// </summary>
        [DisplayName("Source")]
        [SupportInteractivity]
        [SupportColoring(DefaultColoringMode.Hue)]
        [EmptyDataItemPlaceholder("Source")]
        public Dimension Source
        {
            get => GetPropertyValue<Dimension>(nameof(Source));
            set => SetPropertyValue(value, nameof(Source));
        }

        [DisplayName("Target")]
        [SupportInteractivity]
        [SupportColoring(DefaultColoringMode.Hue)]
        [EmptyDataItemPlaceholder("Target")]
        public Dimension Target
        {
            get => GetPropertyValue<Dimension>(nameof(Target));
            set => SetPropertyValue(value, nameof(Target));
        }

        [DisplayName("Weight")]
        [EmptyDataItemPlaceholder("Weight")]
        public Measure Weight
        {
            get => GetPropertyValue<Measure>(nameof(Weight));
            set => SetPropertyValue(value, nameof(Weight));
        }

        #endregion Data Item definition
    }
}
