/*
 * The Material Usage Log counterpart of the inventory review expression. The base class takes the
 * count and the name lookup from the model's material usage expression list, and takes the warning
 * texts, column description and XML element name from here. It also answers false for
 * SupportsEvaluationType. ReadFromXml is used when loading and accepts only the
 * MaterialUsageLogExpression element.
 */
using System;

using GalteZa;
using GalteZa.Extensions;
using System.Xml;

using AddInContexts;
using App.Facility;
using ValueProviders;

namespace App.Experimentation
{
	/// <summary>
	/// Defines a user-created log expression for the Material Usage Log.
	/// </summary>
	internal class MaterialUsageExpression : LogExpressionBase
	{
		public MaterialUsageExpression(FacilityModel hasLogExpressions) : base(hasLogExpressions) { }

		protected override int GetLogExpressionCount(FacilityModel hasLogExpressions)
		{
			return hasLogExpressions.GetMaterialUsageLogExpressions().Count;
		}

		protected override bool HasNamedExpression(FacilityModel hasLogExpressions, string name)
		{
			return hasLogExpressions.GetMaterialUsageLogExpressions().Find(le => le.GetName() == name) != null;
		}

		/// <summary>
		/// Overrides the base answer with false, whereas the inventory review expression keeps the
		/// base default.
		/// </summary>
		protected override bool SupportsEvaluationType { get { return false; } }

		protected override string WarningNomenPrefix
		{
			get
			{
				return "MaterialUsageLogExpression_";
			}
		}

		protected override string WarningHeading
		{
			get
			{
				return ResourceStrings.MaterialUsageNameNotAllowedHeader();
			}
		}

		protected override string WarningContent
		{
			get
			{
				return String.Format(ResourceStrings.MaterialUsageNameNotAllowedContent(), GetName());
			}
		}

		protected override string ExpressionPropertyDescription
		{
			get
			{
				return ResourceStrings.MaterialUsageLogColumnDescription();
			}
		}

		private const string c_xmlElement = "MaterialUsageLogExpression";
		protected override string LogExpressionXmlElement
		{
			get
			{
				return c_xmlElement;
			}
		}

		internal static MaterialUsageExpression ReadFromXml(XmlReader reader, LoadContext context, FacilityModel hasLogExpressions)
		{
			// Any other element name yields null. On a match, the model's CreateQueue supplies the
			// new instance and ReadXml fills it from the reader.
			if (reader.Name == c_xmlElement)
			{
				var returnValue = hasLogExpressions.CreateQueue();
				returnValue.ReadXml(reader, context);
				return returnValue;
			}
			return null;
		}
	}
}
