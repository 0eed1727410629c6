/*
 * A grid row backed by a PropertyInstance. Visibility, error text, image index, list values and
 * child rows come from that instance instead of the base callbacks, while the value itself still
 * flows through the supplied getter and setter. It also exposes the instance and an optional
 * source of reference values.
 */
using System;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Model;
using PropertyGrid;

namespace ValueProviders
{
	internal class ReferencePropertyItem<T0> : GridPropertyBase<T0>, IPropertyProvider, IReferenceProvider
	{
		public ReferencePropertyItem(PropertyInstance property, Func<T0> getter, Action<T0> setter, Func<string[]> displayedValuesNeeded, Func<PropertyReference[]> referenceValuesNeeded) : base(getter, setter, displayedValuesNeeded)
		{
			this.property = property;
			this.referenceValuesNeeded = referenceValuesNeeded;
		}

		public ReferencePropertyItem(PropertyInstance property, Func<T0> getter, Action<T0> setter) : base(getter, setter, null, null, null, null, null, null, null)
		{
			this.property = property;
		}

		public override bool IsVisible()
		{
			// The row is hidden when bH() is false. Otherwise it is visible unless a definition
			// set is found and Bv().c rejects it.
			if (!this.property.bH())
			{
				return false;
			}
			PropertyDefinitionSet definitionSet = this.property.BW()?.dvo;
			return definitionSet == null || this.property.Bv().c(definitionSet);
		}

		public override bool IsEnabled()
		{
			// Always enabled, regardless of any base enabled condition.
			return true;
		}

		public override int ImageIndex()
		{
			// Checks run in order, so a reference shows image 0 even when the later cases would
			// also match. If none match, the result is -1.
			if (this.property.IsAReference())
			{
				return 0;
			}
			if (this.property is IGanttRowInfo ganttRowInfo && ganttRowInfo.bh() != null)
			{
				return 1;
			}
			if (this.property is ExpressionProperty expressionProperty && expressionProperty.bL())
			{
				return 2;
			}
			return -1;
		}

		public override string ErrorText
		{
			get
			{
				// Shows HXi only while HXm is set and bH() is true. Otherwise the result is null.
				return (this.property.HXm != null && this.property.bH()) ? this.property.HXi : null;
			}
		}

		public override string[] DisplayedValuesNeeded()
		{
			string[] array = base.DisplayedValuesNeeded();
			// Falls back to the property's own list when no displayed-values callback was given or
			// it returned null.
			if (array == null)
			{
				array = this.property.GetListValues();
			}
			return array;
		}

		public override IObjectCollection GetChildren()
		{
			RepeatGroup repeatGroup = this.property as RepeatGroup;
			// Only repeat groups have children, and each call builds a new collection around the
			// group.
			return (repeatGroup == null) ? null : new RepeatGroupCollection(repeatGroup);
		}

		protected new PropertyInstance GetShowErrors()
		{
			return this.property;
		}

		public bool CanReferenceParent
		{
			get
			{
				return this.property.Bv().CanBeModified();
			}
		}

		PropertyInstance IPropertyProvider.GetProperty2()
		{
			return this.property;
		}

		public virtual PropertyReference[] ReferenceValuesNeeded()
		{
			// The short constructor leaves this source null, so such rows report no reference
			// values.
			return (this.referenceValuesNeeded == null) ? null : this.referenceValuesNeeded();
		}

		private readonly PropertyInstance property;
		private readonly Func<PropertyReference[]> referenceValuesNeeded;
	}
}
