/*
 * Defines the task-log kind of log expression. It answers count and name lookups against the
 * facility's task log expressions, turns on both Gantt display options, supplies warning and
 * description texts, and names the XML element it is stored under. FromXml is the reader hook and
 * builds an instance only when the reader is on that element.
 */
namespace App.Elements
{
    using System.Xml;
    using AddInContexts;
    using App.Facility;
    using ValueProviders;

    class TaskLogExpression : LogExpressionBase
    {
        private const string ourXmlName = "TaskLogExpression";

        public TaskLogExpression(FacilityModel facility)
            : base(facility)
        {
        }

        protected override int GetLogExpressionCount(FacilityModel facility)
        {
            return facility.GetTaskLogExpressions().Count;
        }

        protected override bool HasNamedExpression(FacilityModel facility, string name)
        {
            // The lookup uses exact, case-sensitive string equality on GetName, so names that
            // differ only in case count as different here.
            return facility.GetTaskLogExpressions().Find(x => x.GetName() == name) != null;
        }

        protected override bool SupportsGanttShowInTooltips
        {
            get { return true; }
        }

        protected override bool SupportsGanttShowInDropdowns
        {
            get { return true; }
        }

        protected override string WarningNomenPrefix
        {
            get { return "TaskLogExpression_"; }
        }

        protected override string WarningHeading
        {
            get { return ResourceStrings.TaskLogExpressionWarningHeading(); }
        }

        protected override string WarningContent
        {
            // The warning text is a format string, and its placeholder receives this expression's
            // current name.
            get { return string.Format(ResourceStrings.TaskLogExpressionWarningContent(), GetName()); }
        }

        protected override string ExpressionPropertyDescription
        {
            get { return ResourceStrings.TaskLogExpressionDescription(); }
        }

        protected override string LogExpressionXmlElement
        {
            get { return ourXmlName; }
        }

        internal static TaskLogExpression FromXml(XmlReader reader, LoadContext context, FacilityModel facility)
        {
            // Any other element name yields null without moving the reader, so the caller can try
            // other readers on the same node.
            if (reader.Name == ourXmlName)
            {
                // The instance is obtained from the facility and then fills itself from the
                // reader.
                TaskLogExpression expression = facility.CreateNode();
                expression.ReadXml(reader, context);
                return expression;
            }
            return null;
        }
    }
}
