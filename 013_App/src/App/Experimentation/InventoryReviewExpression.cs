/*
 * Specializes the shared log expression base for the Inventory Review Log. The base class gets
 * from here the count of expressions in the model's inventory review list, a way to look up a name
 * in that list, the resource texts shown when a name is rejected, the column description and the
 * XML element name. ReadFromXml is the loading entry point: it builds an instance through the
 * model and lets the base class read the content.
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
	/// Defines a user-created log expression for the Inventory Review Log.
	/// </summary>
	internal class InventoryReviewExpression : LogExpressionBase
	{
		public InventoryReviewExpression(FacilityModel hasLogExpressions) : base(hasLogExpressions)
		{

		}

		protected override int GetLogExpressionCount(FacilityModel hasLogExpressions)
		{
			return hasLogExpressions.GetInventoryReviewExpressions().Count;
		}

		/// <summary>
		/// Names are compared with plain, case-sensitive string equality. The result is true when
		/// any inventory review expression already uses this name.
		/// </summary>
		protected override bool HasNamedExpression(FacilityModel hasLogExpressions, string name)
		{
			return hasLogExpressions.GetInventoryReviewExpressions().Find(le => le.GetName() == name) != null;
		}

		protected override string WarningNomenPrefix
		{
			get
			{
				return "InventoryReviewLogExpression_";
			}
		}

		protected override string WarningHeading
		{
			get
			{
				return ResourceStrings.InventoryReviewNameNotAllowedHeader();
			}
		}

		protected override string WarningContent
		{
			get
			{
				// The resource template gets this expression's current name inserted into its
				// placeholder.
				return String.Format(ResourceStrings.InventoryReviewNameNotAllowedContent(), GetName());
			}
		}

		protected override string ExpressionPropertyDescription
		{
			get
			{
				return ResourceStrings.InventoryReviewLogColumnDescription();
			}
		}

		private const string c_xmlElement = "InventoryReviewLogExpression";
		protected override string LogExpressionXmlElement
		{
			get
			{
				return c_xmlElement;
			}
		}

		internal static InventoryReviewExpression ReadFromXml(XmlReader reader, LoadContext context, FacilityModel hasLogExpressions)
		{
			// Returns null when the reader is on any other element. On a match, the model's
			// CreateStation supplies the instance and ReadXml then fills it from the reader.
			if (reader.Name == c_xmlElement)
			{
				var returnValue = hasLogExpressions.CreateStation();
				returnValue.ReadXml(reader, context);
				return returnValue;
			}
			return null;
		}
	}
}
