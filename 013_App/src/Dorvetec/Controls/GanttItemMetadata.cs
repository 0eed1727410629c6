/*
 * Declares the metadata for a custom Gantt dashboard item: its toolbox name, icon and description,
 * and the four data bindings the user fills in. Each binding is a Dimension stored through the
 * base class under its property name. Text names each bar, Start Date and Finish Date bound it in
 * time, and Group By groups the bars. All four support interactivity; only Text declares a
 * coloring mode, and it turns coloring off.
 */
using DevExpress.DashboardCommon;
using System.ComponentModel;
using System.Reflection;

namespace Dorvetec.Controls
{
    [DisplayName("Gantt")]
    [Obfuscation(Exclude = true)]
    [CustomItemImage("Dorvetec.Controls.Resources.GanttCustomItem.svg")]
    [CustomItemDescription("Create a Gantt diagram dashboard item and insert it into the dashboard.\n\nThe Gantt diagram visually represents tasks, timelines, and progress.")]
    class GanttItemMetadata : CustomItemMetadata
    {
        #region Data Item definition
        [DisplayName("Text")]
        [SupportInteractivity]
        [SupportColoring(DefaultColoringMode.None)]
        [EmptyDataItemPlaceholder("Text")]
        public Dimension Text
        {
            // The key is produced by nameof, so renaming the property also changes the key under
            // which the binding is stored.
            get => GetPropertyValue<Dimension>(nameof(Text));
            set => SetPropertyValue(value, nameof(Text));
        }

        /// <summary>
        /// Both date bindings accept only discrete date fields and default to grouping by date and
        /// hour, so start and finish keep their time of day instead of collapsing to whole days.
        /// </summary>
        [DisplayName("Start Date")]
        [SupportInteractivity]
        [EmptyDataItemPlaceholder("Start Date")]
        [SupportedDataTypes(DataSourceFieldType.DiscreteDate)]
        [DefaultGroupInterval(DateTimeGroupInterval.DateHour)]
        public Dimension StartDate
        {
            get => GetPropertyValue<Dimension>(nameof(StartDate));
            set => SetPropertyValue(value, nameof(StartDate));
        }

        [DisplayName("Finish Date")]
        [SupportInteractivity]
        [EmptyDataItemPlaceholder("Finish Date")]
        [SupportedDataTypes(DataSourceFieldType.DiscreteDate)]
        [DefaultGroupInterval(DateTimeGroupInterval.DateHour)]
        public Dimension FinishDate
        {
            get => GetPropertyValue<Dimension>(nameof(FinishDate));
            set => SetPropertyValue(value, nameof(FinishDate));
        }

        /// <summary>
        /// The placeholder text is what the empty binding slot shows until a field is dropped onto
        /// it.
        /// </summary>
        [DisplayName("Group By")]
        [SupportInteractivity]
        [EmptyDataItemPlaceholder("Group By")]
        public Dimension GroupBy
        {
            get => GetPropertyValue<Dimension>(nameof(GroupBy));
            set => SetPropertyValue(value, nameof(GroupBy));
        }

        #endregion Data Item definition
    }
}
