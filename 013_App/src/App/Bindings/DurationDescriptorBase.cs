/*
 * Abstract read-only property descriptor for a column named "Duration", typed as nullable double,
 * whose header adds the time-unit label taken from the unit context. Subclasses supply
 * ComponentType and GetValue, while setting, resetting and serialization are turned off.
 */
namespace App.Bindings {
  using System;
  using System.ComponentModel;
  using App.Expressions3;
  using Csv;
  using Enums = Dorvetec.DorvetecEnums;

  internal abstract class DurationDescriptorBase : PropertyDescriptor {
    #region Construction

    protected IUnitContext unitContext;
    public DurationDescriptorBase(IUnitContext eState) : base("Duration", null) { unitContext = eState; }

    // The unit context the durations are shown in, as the kinds of column name it.
    protected IUnitContext UnitContext => unitContext;

    protected IUnitContext Model => unitContext;

    protected IUnitContext Context => unitContext;
    #endregion Construction

    protected override System.Attribute[] AttributeArray {
      // A new array is built on every read, so the display-name attribute follows the context's
      // current time unit.
      get { return new System.Attribute[] {new DisplayNameAttribute(DisplayName), new System.ComponentModel.DataAnnotations.DisplayFormatAttribute{DataFormatString = "{G6}"}}; }
      set { base.AttributeArray = value; }
    }

    public override string DisplayName {
      // With no unit context, 0 is passed as the unit setting instead of querying the context, so
      // a null context does not throw.
      get { return $"{Name} ({UnitConverter.A(Enums.UnitType.Time, unitContext == null ? 0 : unitContext.GetUnitsFor(Enums.UnitType.Time))})"; }
    }

    public override bool CanResetValue(object component) {
      return false;
    }

    public override bool IsReadOnly => true;

    /// <summary>
    /// Nullable so subclasses can return null for records without a duration.
    /// </summary>
    public override System.Type PropertyType => typeof(double?);

    public override void ResetValue(object component) {
    }

    public override void SetValue(object component, object value) {
    }

    public override bool ShouldSerializeValue(object component) {
      return false;
    }
  }
}
