using System.Runtime.CompilerServices;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using Parsing;
using Dorvetec.DorvetecEnums;
using AldaLix;

namespace App.Expressions3;

/// <summary>
/// Keeps the three box dimensions of an object in a BoxSize state value and tells the owning
/// ObjectRunSpace before and after each size change.
/// </summary>
internal class DimensionModel : ParameterElementBase<BoxSize, BoxSizeConverter> {
	public DimensionModel(StateValueProperty property, ElementRunSpace runSpace)
		: base(property, runSpace) {
		ab();
	}

	public void ApplyBounds(ObjectSize am) {
		SetBounds(am.Length, am.Width, am.Height);
	}

	/// <summary>
	/// Arguments map in order to fFY length, width and height. Nothing is raised when all three
	/// already match, so setting equal values never notifies.
	/// </summary>
	public void SetBounds(double width, double height, double depth) {
		RunSpace.GetTimeSource().d();
		if (fFY.GetLength() != width || fFY.GetWidth() != height || fFY.GetHeight() != depth) {
			// The owner is warned with the new sizes while fFY still holds the old ones, so it can
			// compare both.
			RaiseSizeChanging(width, height, depth);
			fFY.SetLength(width);
			fFY.SetWidth(height);
			fFY.SetHeight(depth);
			// ChangeKind.None is the kind that makes NotifyRunSpaceSubscribersOfChangeCore send
			// NotifySizeChanged to the owner.
			NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}
	}

	/// <summary>
	/// Width reads and writes the fFY length, Height the fFY width, and Depth the fFY height.
	/// </summary>
	public double Width {
		get {
			return fFY.GetLength();
		}
		set {
			RunSpace.GetTimeSource().d();
			if (value != fFY.GetLength()) {
				// The two dimensions that are not changing are passed as they stand, so the owner
				// always gets a full size.
				RaiseSizeChanging(value, fFY.GetWidth(), fFY.GetHeight());
				fFY.SetLength(value);
				NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
			}
		}
	}

	public double Height {
		get {
			return fFY.GetWidth();
		}
		set {
			RunSpace.GetTimeSource().d();
			if (value != fFY.GetWidth()) {
				RaiseSizeChanging(fFY.GetLength(), value, fFY.GetHeight());
				fFY.SetWidth(value);
				NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
			}
		}
	}

	public double Depth {
		get {
			return fFY.GetHeight();
		}
		set {
			RunSpace.GetTimeSource().d();
			if (value != fFY.GetHeight()) {
				RaiseSizeChanging(fFY.GetLength(), fFY.GetWidth(), value);
				fFY.SetHeight(value);
				NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
			}
		}
	}

	public double Offset {
		get {
			return fFY.GetVolume();
		}
	}

	/// <summary>
	/// The box's length and width as a link's cross section is made from them (length first).
	/// </summary>
	public double m() => Width;

	public double N() => Height;

	/// <summary>
	/// The level a link's cross-sectional area is taken at: its width, as the link's flow rate
	/// takes the area at it.
	/// </summary>
	public double GetMeasurementInvariant() => N();

	/// <summary>
	/// The value of a flow piece's size: its volume. Setting it keeps length and width and
	/// changes the height, with the owner told as for any size change.
	/// </summary>
	public double GetValue() => Offset;

	public void SetValue(double value) {
		BoxSize size = fFY;
		size.SetVolume(value);
		SetBounds(size.GetLength(), size.GetWidth(), size.GetHeight());
	}

	/// <summary>
	/// Table values carry the volume, not the single dimensions.
	/// </summary>
	public override object TableValue(IUnitContext context) {
		return fFY.GetVolume();
	}

	public override void SetTableValue(object value, IUnitContext context) {
		fFY.SetVolume((double)value);
	}

	private void RaiseSizeChanging(double width, double height, double depth) {
		// Only an ObjectRunSpace owner is warned; any other run space gets no size-changing call.
		if (GetRunSpace() is ObjectRunSpace objectRunSpace && objectRunSpace != null) {
			objectRunSpace.NotifySizeChanging(width, height, depth);
		}
	}

	protected override void NotifyRunSpaceSubscribersOfChangeCore(StateRunSpace.ChangeKind kind, int index, StateRunSpace.ArrayIndex arrayIndex) {
		// The owner hears of the change before the base notifies the other subscribers.
		if (kind == StateRunSpace.ChangeKind.None) {
			(GetRunSpace() as ObjectRunSpace)?.NotifySizeChanged(this);
		}
		base.NotifyRunSpaceSubscribersOfChangeCore(kind, index, arrayIndex);
	}
}
