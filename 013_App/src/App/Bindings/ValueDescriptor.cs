/*
 * Adds an editable units column beside a numeric property, reading and writing that property on an
 * ObjectInstance's propertyGroup row. The numeric value is converted to and from text through
 * UnitConverter by the property's unit type. PropertyNameHelper copies the definition's category
 * and description onto a column's attributes.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using App.Expressions2;
using App.Model;
using App.Properties;
using Csv;
using Resources;
using Dorvetec.Containers;

namespace App.Bindings
{
	internal class ValueDescriptor : TypedDescriptorBase<ObjectInstance, string>
	{
		/// <summary>
		/// Its dup is the slot of the numeric property inside each instance's row.
		/// </summary>
		private readonly NumericPropertyDefinition definition;

		public ValueDescriptor(NumericPropertyDefinition aa, bool ab = false, bool ac = false)
			: base(NumericPropertyDefinition.ToUnitsPropertyName(aa.Name), CreateAttributes(aa, ab, ac))
		{
			definition = aa;
		}

        /// <summary>
        /// The display name comes from resources rather than the definition, and the category and
        /// description are added only when ab is true, with ac passed on to include the
        /// description.
        /// </summary>
        private static Attribute[] CreateAttributes(NumericPropertyDefinition aa, bool ab, bool ac)
		{
			var list = new List<Attribute>();
			list.Add(new System.ComponentModel.DisplayNameAttribute(ResourceStrings.aXp()));
            list.Add(new Dorvetec.Containers.SpecialEditorAttribute(VisitStage.Member0));

			if (ab)
			{
				PropertyNameHelper.A(aa, list, ac);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns null for anything not an ObjectInstance, so GetValue and SetValue then do
		/// nothing.
		/// </summary>
		private TableRow GetRow(object aa)
		{
			if (aa is ObjectInstance yD)
			{
				return yD.propertyGroup;
			}
			return null;
		}

		public override bool IsReadOnly => false;

		public override object GetValue(object aa)
		{
			TableRow yF = GetRow(aa);
			// The bounds check covers rows shorter than the definition's slot, and a property that
			// is a reference shows no value.
			if (yF != null && definition.dup < yF.Count && yF[definition.dup] is NumericProperty afq && !afq.IsAReference())
			{
				return UnitConverter.A(afq.GetUnitType(), afq.GetIntegerValue());
			}
			return null;
		}

		public override void SetValue(object aa, object ab)
		{
			TableRow yF = GetRow(aa);
			if (yF != null && definition.dup < yF.Count && yF[definition.dup] is NumericProperty afq)
			{
				// The text is parsed back to an integer with the same unit type, so what the user
				// types is stored in the property's integer form.
				afq.SetIntegerValue(UnitConverter.A(afq.GetUnitType(), ab.ToString(), false));
			}
		}

		public override void ResetValue(object aa)
		{
		}
	}

	/// <summary>
	/// The attributes a column takes from the property definition it shows.
	/// </summary>
	internal static class PropertyNameHelper
	{
		/// <summary>
		/// Adds the definition's category, so the column is grouped with its property, and, when
		/// asked, the definition's description.
		/// </summary>
		public static void A(PropertyDefinition definition, List<Attribute> attributes, bool withDescription)
		{
			if (!string.IsNullOrEmpty(definition.CategoryName))
			{
				attributes.Add(new System.ComponentModel.CategoryAttribute(definition.CategoryName));
			}

			if (withDescription && !string.IsNullOrEmpty(definition.Description))
			{
				attributes.Add(new System.ComponentModel.DescriptionAttribute(definition.Description));
			}
		}
	}
}
