/*
 * Exposes a hidden, read-only key column holding a 1-based row number: RowIndex 0 reads as 1, and
 * a non-row component reads as -1.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using BrideLin.DTO;

namespace Querying
{
	internal class RowNumberDescriptor : PropertyDescriptor
	{
		/// <summary>
		/// Key marks the column as the row identity, and Browsable false keeps it out of browsable
		/// property lists.
		/// </summary>
		public RowNumberDescriptor(string aa) : base(aa, new Attribute[] { new KeyAttribute(), new BrowsableAttribute(false) }) { }
		public override System.Type ComponentType => typeof(BrideLin.DTO.TableRowDataDTO);
		public override bool IsReadOnly => true;
		public override System.Type PropertyType => typeof(int);
		public override string DisplayName => "Row";
		public override bool CanResetValue(object aa) => false;
		public override object GetValue(object aa)
		{
			var item = aa as BrideLin.DTO.TableRowDataDTO;
			if (item != null)
			{
				return item.RowIndex + 1;
			}
			return -1;
		}
		public override void ResetValue(object aa) { }
		public override void SetValue(object aa, object ab) { }
		public override bool ShouldSerializeValue(object aa) => false;
	}
}
