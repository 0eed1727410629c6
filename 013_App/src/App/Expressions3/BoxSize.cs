/*
 * Holds an object's length, width and height as plain numbers and maps them to expression values
 * by parameter index: -1 is volume, 0 to 2 are length, width and height, and 3 to 5 are their
 * rates of change. BoxSizeConverter reads each dimension live from the owner's ObjectRunSpace,
 * taking length as the maximum size, width as the minimum and height as the nominal. When an
 * expression writes one dimension, the other two are refreshed from the run space before the new
 * value is stored; writing the volume rescales only the height. Initial values come from the
 * cached sizes of the DimensionState.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using App.Facility;
using App.Model;
using Engine;
using Dorvetec.DorvetecEnums;

namespace App.Expressions3
{
    /// <summary>
    /// BoxSize holds the length, width and height of an object.
    /// </summary>
    internal struct BoxSize : IEquatable<BoxSize>
    {
        private double length;
        private double width;
        private double height;

        /// <summary>
        /// Constructs a BoxSize.
        /// </summary>
        /// <param name="length">Length of the object</param>
        /// <param name="width">Width of the object</param>
        /// <param name="height">Height of the object</param>
        public BoxSize(double length, double width, double height)
        {
            this.length = length;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        public double GetLength()
        {
            return this.length;
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        public double GetWidth()
        {
            return this.width;
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        public double GetHeight()
        {
            return this.height;
        }

        /// <summary>
        /// Volume calculated from the size (Length * Width * Height).
        /// </summary>
        public double GetVolume()
        {
            return this.length * this.width * this.height;
        }

        /// <summary>
        /// Sets Length.
        /// </summary>
        public void SetLength(double value)
        {
            this.length = value;
        }

        /// <summary>
        /// Sets Width.
        /// </summary>
        public void SetWidth(double value)
        {
            this.width = value;
        }

        /// <summary>
        /// Sets Height.
        /// </summary>
        public void SetHeight(double value)
        {
            this.height = value;
        }

        /// <summary>
        /// Sets Volume and recalculates Height. Width and Length are left unchanged.
        /// </summary>
        public void SetVolume(double value)
        {
            // Example: a 2 by 3 by 4 box has volume 24; setting 48 keeps length 2 and width 3 and
            // gives height 48 / 6 = 8.
            double newHeight = this.height;

            // An unchanged volume, or a zero length or width, leaves the height as it was, so
            // there is never a division by zero.
            if (value != this.GetVolume())
            {
                double width_x_length = this.length * this.width;
                if (width_x_length != 0)
                {
                    // keep length and width the same, adjust height
                    newHeight = value / width_x_length;
                }
            }

            this.height = newHeight;
        }

        public bool Equals(BoxSize other)
        {
            // Doubles are compared exactly, so sizes that differ only by rounding are unequal.
            return this.length == other.length &&
                   this.width == other.width &&
                   this.height == other.height;
        }

        public override int GetHashCode()
        {
            // XOR ignores order, so sizes with the same dimensions in another order hash alike;
            // Equals still tells them apart.
            return this.length.GetHashCode() ^ this.width.GetHashCode() ^ this.height.GetHashCode();
        }
    } // BoxSize

    /// <summary>
    /// Converts the size state of an object to and from expression values.
    /// </summary>
    internal class BoxSizeConverter : IValueComparer<BoxSize>, IEqualityComparer<BoxSize>
    {
        /// <summary>
        /// currentValue is a copy of the struct, so the changes below affect only the returned
        /// value.
        /// </summary>
        public BoxSize FromExpressionResult(BoxSize currentValue, ExpressionValue value, int parameterIndex, StateRunSpace user)
        {
            // An index outside -1 to 2 matches no case and returns currentValue unchanged.
            double dblValue = value.GetNumber();
            DimensionModel mUser = user as DimensionModel;
            ObjectRunSpace userEnt = user.GetRunSpace() as ObjectRunSpace;

            switch (parameterIndex)
            {
                case -1:
                    // Writes to the volume go through SetVolume, so only the height changes.
                    currentValue.SetVolume(dblValue);
                    break;

                case 0:
                    // A negative length is reported to the run space's error handler with the
                    // current time, but the value is still stored below.
                    if (dblValue < 0.0)
                        user.GetRunSpace().runtimeErrorHandler(
                            user.GetRunSpace().GetTimeSource().GetNow(),
                            null,
                            user.GetRunSpace().Definition,
                            null,
                            string.Format(ResourceStrings.NegativeSizeErrorFormat(), dblValue, user.Name, "Length"),
                            null);

                    // The other two dimensions are refreshed from the run space first, so a stale
                    // currentValue does not carry an old width or height into the result.
                    currentValue.SetWidth(userEnt.GetSize(mUser, ObjectRunSpace.SizeDimension.Minimum));
                    currentValue.SetHeight(userEnt.GetSize(mUser, ObjectRunSpace.SizeDimension.Nominal));
                    currentValue.SetLength(dblValue);
                    break;

                case 1:
                    if (dblValue < 0.0)
                        user.GetRunSpace().runtimeErrorHandler(
                            user.GetRunSpace().GetTimeSource().GetNow(),
                            null,
                            user.GetRunSpace().Definition,
                            null,
                            string.Format(ResourceStrings.NegativeSizeErrorFormat(), dblValue, user.Name, "Width"),
                            null);

                    // Same pattern for width: length and height come from the run space's maximum
                    // and nominal sizes.
                    currentValue.SetLength(userEnt.GetSize(mUser, ObjectRunSpace.SizeDimension.Maximum));
                    currentValue.SetHeight(userEnt.GetSize(mUser, ObjectRunSpace.SizeDimension.Nominal));
                    currentValue.SetWidth(dblValue);
                    break;

                case 2:
                    if (dblValue < 0.0)
                        user.GetRunSpace().runtimeErrorHandler(
                            user.GetRunSpace().GetTimeSource().GetNow(),
                            null,
                            user.GetRunSpace().Definition,
                            null,
                            string.Format(ResourceStrings.NegativeSizeErrorFormat(), dblValue, user.Name, "Height"),
                            null);

                    // Same pattern for height: length and width come from the run space's maximum
                    // and minimum sizes.
                    currentValue.SetLength(userEnt.GetSize(mUser, ObjectRunSpace.SizeDimension.Maximum));
                    currentValue.SetWidth(userEnt.GetSize(mUser, ObjectRunSpace.SizeDimension.Minimum));
                    currentValue.SetHeight(dblValue);
                    break;
            }

            return currentValue;
        }

        /// <summary>
        /// Values are read straight from the run space, not from initialValue; any index outside -1
        /// to 5 gives ExpressionValue.AnyValue.
        /// </summary>
        public ExpressionValue ToExpressionResult(BoxSize initialValue, int parameterId, StateRunSpace user)
        {
            DimensionModel msUser = user as DimensionModel;
            ObjectRunSpace userEnt = user.GetRunSpace() as ObjectRunSpace;

            switch (parameterId)
            {
                case -1:
                    return userEnt.GetSizeVolume(msUser);
                case 0:
                    return userEnt.GetSize(msUser, ObjectRunSpace.SizeDimension.Maximum);
                case 1:
                    return userEnt.GetSize(msUser, ObjectRunSpace.SizeDimension.Minimum);
                case 2:
                    return userEnt.GetSize(msUser, ObjectRunSpace.SizeDimension.Nominal);
                case 3:
                    return userEnt.GetSizeRateOfChange(msUser, ObjectRunSpace.SizeDimension.Maximum);
                case 4:
                    return userEnt.GetSizeRateOfChange(msUser, ObjectRunSpace.SizeDimension.Minimum);
                case 5:
                    return userEnt.GetSizeRateOfChange(msUser, ObjectRunSpace.SizeDimension.Nominal);
                default:
                    return ExpressionValue.AnyValue;
            }
        }

        /// <summary>
        /// Uses the same index mapping as ToExpressionResult and pairs each value with a unit:
        /// volume, length, or travel rate for the rates. An unknown index formats 0 with an
        /// unspecified unit.
        /// </summary>
        public String FormattedValue(IUnitContext modelUser, BoxSize currentState, int parameterIndex, StateRunSpace user)
        {
            DimensionModel mUser = user as DimensionModel;
            ObjectRunSpace userEnt = user.GetRunSpace() as ObjectRunSpace;
            UnitType unitType = UnitType.Unspecified;
            double displayValue = 0;

            switch (parameterIndex)
            {
                case -1:
                    unitType = UnitType.Volume;
                    displayValue = userEnt.GetSizeVolume(mUser);
                    break;
                case 0:
                    unitType = UnitType.Length;
                    displayValue = userEnt.GetSize(mUser, ObjectRunSpace.SizeDimension.Maximum);
                    break;
                case 1:
                    unitType = UnitType.Length;
                    displayValue = userEnt.GetSize(mUser, ObjectRunSpace.SizeDimension.Minimum);
                    break;
                case 2:
                    unitType = UnitType.Length;
                    displayValue = userEnt.GetSize(mUser, ObjectRunSpace.SizeDimension.Nominal);
                    break;
                case 3:
                    unitType = UnitType.TravelRate;
                    displayValue = userEnt.GetSizeRateOfChange(mUser, ObjectRunSpace.SizeDimension.Maximum);
                    break;
                case 4:
                    unitType = UnitType.TravelRate;
                    displayValue = userEnt.GetSizeRateOfChange(mUser, ObjectRunSpace.SizeDimension.Minimum);
                    break;
                case 5:
                    unitType = UnitType.TravelRate;
                    displayValue = userEnt.GetSizeRateOfChange(mUser, ObjectRunSpace.SizeDimension.Nominal);
                    break;
            }

            return ValueFormatter.Format(displayValue, modelUser, unitType);
        }

        public BoxSize GetInitialValue(StateRunSpace user, ObjectRunSpace entity)
        {
            DimensionState init = user.GetElementState() as DimensionState;
            // use cached values (even when using expression) such that changes to dependancies are not detected until after initialization
            return new BoxSize(init.GetCachedLength(), init.GetCachedWidth(), init.GetCachedHeight());
        }

        /// <summary>
        /// Defers to the struct's own Equals and GetHashCode, so the comparer and BoxSize agree on
        /// equality.
        /// </summary>
        public bool Equals(BoxSize x, BoxSize y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(BoxSize obj)
        {
            return obj.GetHashCode();
        }
    } // BoxSizeConverter
}
