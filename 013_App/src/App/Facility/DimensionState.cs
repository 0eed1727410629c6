/*
 * Treats a three-parameter grid item as length (index 0), width (1) and height (2), and derives
 * volume, a combined Scale and a text summary from them. Each accepted assignment and each value
 * change is reported to the owning object when that object is an AttachedObjectType.
 */
using AgentStatistics;
using System.Collections.Generic;
using App.Elements;
using App.Expressions3;
using App.Model;
using App.Properties;
using Parsing;

namespace App.Facility
{
	internal class DimensionState : ParameterGridItem
	{
		public DimensionState(BoxDimensions aa, StateValueList ab)
			: base(aa, ab)
		{
		}
		public override StateRunSpace CreateStateRunSpace(ElementRunSpace aa)
		{
			return new DimensionModel(this, aa);
		}
		public double GetLength()
		{
			return GetParameterValue(0);
		}
		public void SetLength(double aa)
		{
			AssignParameterInitialValue(0, aa);
		}
		public double GetWidth()
		{
			return GetParameterValue(1);
		}
		public void SetWidth(double aa)
		{
			AssignParameterInitialValue(1, aa);
		}
		public double GetHeight()
		{
			return GetParameterValue(2);
		}
		public void SetHeight(double aa)
		{
			AssignParameterInitialValue(2, aa);
		}
		public double GetCachedLength() => GetParameterValue(0);
		public double GetCachedWidth() => GetParameterValue(1);
		public double GetCachedHeight() => GetParameterValue(2);
		/// <summary>
		/// The dimensions are captured before the base assignment so the owner receives the
		/// previous size. If the base reports no change, the owner is not notified. SetDimensions
		/// can therefore notify up to three times, each time with the size as it stood at that
		/// call.
		/// </summary>
		public override bool AssignParameterInitialValue(int aa, double ab)
		{
			Scale ac = GetDimensions();
			if (base.AssignParameterInitialValue(aa, ab))
			{
				NotifyValueChanged(ac);
				return true;
			}
			return false;
		}
		protected override void OnValueChanged()
		{
			// No previous size is known here, so Scale.Empty is passed in its place.
			NotifyValueChanged(Scale.Empty);
			base.OnValueChanged();
		}
		protected void NotifyValueChanged(Scale aa)
		{
			(this.Owner?.OwnerObject as AttachedObjectType)?.OnDimensionsChanged(this, aa);
		}
		public double GetVolume()
		{
			return GetLength() * GetWidth() * GetHeight();
		}
		public Scale GetDimensions()
		{
			return new Scale(GetLength(), GetWidth(), GetHeight());
		}
		public void SetDimensions(double aa, double ab, double ac)
		{
			SetLength(aa);
			SetWidth(ab);
			SetHeight(ac);
		}
		protected override string SummaryValue
		{
			get
			{
				List<string> aa = new List<string>();
				// For example, shown values 2.5, 1.25 and 3 give "2.5 x 1.25 x 3". Length always
				// appears because index 0 is forced visible below.
				for (int ab = 0; ab < ParameterValues.Length; ab++)
				{
					if (ShowShouldParameterInGridItemProperties(ab))
					{
						aa.Add(ParameterValues[ab].ToString("0.###"));
					}
				}
				return string.Join(" x ", aa.ToArray());
			}
		}
		protected override bool ShowShouldParameterInGridItemProperties(int aa)
		{
			if (aa == 0)
			{
				return true;
			}
			return base.ShowShouldParameterInGridItemProperties(aa);
		}
	}

}
