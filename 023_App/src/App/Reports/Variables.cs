/*
 * Small mutable holders: a numeric units range, an average/maximum/minimum summary, an owner name
 * paired with its details, a named toggle, a color tied to a value, and a label with a count. None
 * of them validates its input.
 */
using System.Drawing;

namespace App.Reports
{
    /// <summary>
    /// Nothing keeps the lower bound at or below the upper; both start at 0.
    /// </summary>
    internal class UnitsRange
    {
        double mLowerBound;
        double mUpperBound;

        public double LowerBound() { return mLowerBound; }
        public void SetLowerBound(double value) { mLowerBound = value; }
        public double UpperBound() { return mUpperBound; }
        public void SetUpperBound(double value) { mUpperBound = value; }
    }

    /// <summary>
    /// The three figures are stored independently; no check keeps minimum, average and maximum in
    /// order.
    /// </summary>
    internal class UnitsOwnedSummary
    {
        double mAverageUnits;
        double mMaximumUnits;
        double mMinimumUnits;

        public double AverageUnits() { return mAverageUnits; }
        public void SetAverageUnits(double value) { mAverageUnits = value; }
        public double MaximumUnits() { return mMaximumUnits; }
        public void SetMaximumUnits(double value) { mMaximumUnits = value; }
        public double MinimumUnits() { return mMinimumUnits; }
        public void SetMinimumUnits(double value) { mMinimumUnits = value; }
    }

    /// <summary>
    /// The name and the details object are set separately, so nothing keeps them in agreement.
    /// </summary>
    internal class OwnerBinding
    {
        string mOwnerName;
        OwnerDetails mOwner;

        public string OwnerName() { return mOwnerName; }
        public void SetOwnerName(string value) { mOwnerName = value; }
        public OwnerDetails Owner() { return mOwner; }
        public void SetOwner(OwnerDetails value) { mOwner = value; }
    }

    /// <summary>
    /// Only the name is set by the constructor and both fields are readonly, so an instance never
    /// changes after creation.
    /// </summary>
    internal class NamedToggle
    {
        readonly string mName;
        readonly bool mIsEnabled;

        public NamedToggle(string name)
        {
            mName = name;
        }

        public string Name() { return mName; }
        public bool IsEnabled() { return mIsEnabled; }
    }

    internal class ColorValuePair
    {
        Color mColor;
        /// <summary>
        /// Holds any value as object; value types are boxed when stored.
        /// </summary>
        object mValue;

        public Color Color() { return mColor; }
        public void SetColor(Color value) { mColor = value; }
        public object Value() { return mValue; }
        public void SetValue(object value) { mValue = value; }
    }

    internal class LabelCount
    {
        string mLabel;
        int mCount;

        public string Label() { return mLabel; }
        public void SetLabel(string value) { mLabel = value; }
        public int Count() { return mCount; }
        public void SetCount(int value) { mCount = value; }
    }
}
