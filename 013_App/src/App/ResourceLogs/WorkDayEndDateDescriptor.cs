/*
 * Supplies a hidden, read-only DateTime column for TableRow components. Its value is the row's
 * WorkDayExceptionsDate time plus 24 hours. A component that is not a TableRow, a missing property
 * or an empty time all yield null. Setting or resetting the value throws NotSupportedException.
 */
using System;
using System.ComponentModel;
using App.Bindings;
using App.Model;
using App.Storage;
using Csv;

namespace App.ResourceLogs
{
	internal class WorkDayEndDateDescriptor : PropertyDescriptor
	{
		public WorkDayEndDateDescriptor() : base("WorkDayExceptionsEndDate", new Attribute[] { new ReadOnlyAttribute(true), new BrowsableAttribute(false) })
		{
		}

		public override object GetValue(object component)
		{
			TableRow row = component as TableRow;
			if (row == null)
				return null;

			ITimeProperty cell = row.A((PropertyInstance item) => NameComparer.A(item.Name, "WorkDayExceptionsDate"), RuleOrigin.Cod) as ITimeProperty;
			if (cell == null)
				return null;

			if (!cell.TimeValue.HasValue)
				return null;

			// Example: a date of midnight on day D gives midnight on day D+1.
			return cell.TimeValue.Value.AddHours(24);
		}

		public override Type ComponentType { get { return typeof(TableRow); } }
		public override Type PropertyType { get { return typeof(DateTime); } }
		public override bool IsReadOnly { get { return true; } }

		public override void SetValue(object component, object value) { throw new NotSupportedException(); }
		public override bool CanResetValue(object component) { return false; }
		public override void ResetValue(object component) { throw new NotSupportedException(); }
		public override bool ShouldSerializeValue(object component) { return false; }
	}
}
