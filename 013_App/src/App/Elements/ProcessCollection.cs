/*
 * Represents one task-state log expression. The base class supplies the behaviour, and these
 * overrides point it at the model's task-state expression list, its XML element name and its
 * warning texts.
 */
using System.Xml;
using AddInContexts;
using App.Facility;
using ValueProviders;

namespace App.Elements
{
	internal class ProcessCollection : LogExpressionBase
	{
		private const string Fud = "TaskStateLogExpression";

		public ProcessCollection(FacilityModel nmf) : base(nmf)
		{
		}

		protected override int GetLogExpressionCount(FacilityModel nmf)
		{
			return nmf.GetTaskStateLogExpressions().Count;
		}

		protected override bool HasNamedExpression(FacilityModel nmf, string nameToCheck)
		{
			return nmf.GetTaskStateLogExpressions().Find(r => r.GetName() == nameToCheck) != null;
		}

		internal static ProcessCollection FromXml(XmlReader xR, LoadContext StV, FacilityModel SfL)
		{
			// The reader must already be on a TaskStateLogExpression element. For any other
			// element the method returns null without moving the reader, so the caller can offer
			// that element to another reader.
			if (xR.Name == Fud)
			{
				ProcessCollection ce = SfL.CreateConnector();
				ce.ReadXml(xR, StV);
				return ce;
			}

			return null;
		}

		protected override string WarningNomenPrefix => "TaskStateLogExpression_";

		protected override string WarningHeading => ResourceStrings.apO();
		protected override string WarningContent => string.Format(ResourceStrings.apn(), GetName());
		protected override string ExpressionPropertyDescription => ResourceStrings.apN();
		protected override string LogExpressionXmlElement => Fud;
	}
}
