/*
 * Adapts the shared log expression base to constraint expressions. The count and name checks query
 * the facility model's constraint expression list. The overrides supply warning text, a Gantt
 * tooltip flag and the XML element name, and ReadFromXml builds an instance from saved XML.
 */
using System.Xml;
using AddInContexts;
using App.Facility;
using ValueProviders;

namespace App.Experimentation
{
	internal class ConstraintLogExpression : LogExpressionBase
	{
		public ConstraintLogExpression(FacilityModel model) : base(model)
		{
		}

		protected override int GetLogExpressionCount(FacilityModel model)
		{
			return model.GetConstraintExpressions().Count;
		}

		/// <summary>
		/// True when any expression in the model's constraint list has exactly this name; the ==
		/// comparison is ordinal and case-sensitive.
		/// </summary>
		protected override bool HasNamedExpression(FacilityModel model, string name)
		{
			return model.GetConstraintExpressions().Find(e => e.GetName() == name) != null;
		}

		protected override bool SupportsGanttShowInTooltips
		{
			get
			{
				return true;
			}
		}

		protected override string WarningNomenPrefix
		{
			get
			{
				return "ConstraintLogExpression_";
			}
		}

		protected override string WarningHeading
		{
			get
			{
				return ResourceStrings.Ew();
			}
		}

		protected override string WarningContent
		{
			get
			{
				// The warning content template gets this expression's own name as argument {0}.
				return string.Format(ResourceStrings.EW(), GetName());
			}
		}

		protected override string ExpressionPropertyDescription
		{
			get
			{
				return ResourceStrings.Ev();
			}
		}

		private const string XmlElementName = "ConstraintLogExpression";
		
		protected override string LogExpressionXmlElement
		{
			get
			{
				return ConstraintLogExpression.XmlElementName;
			}
		}

		internal static ConstraintLogExpression ReadFromXml(XmlReader reader, LoadContext context, FacilityModel model)
		{
			// When the reader sits on a different element, this returns null without touching the
			// reader; otherwise a fresh instance from the model reads its state from the current
			// element.
			if (reader.Name == ConstraintLogExpression.XmlElementName)
			{
				ConstraintLogExpression e = model.CreateSource();
				e.ReadXml(reader, context);
				return e;
			}
			return null;
		}
	}
}
