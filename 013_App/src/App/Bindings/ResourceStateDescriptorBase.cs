namespace App.Bindings {
  using System.ComponentModel;
  using App.Properties;

  /// <summary>
  /// Wraps a property descriptor and only returns values for records that have an end time.
  /// </summary>
  internal abstract class ResourceStateDescriptorBase : PropertyDescriptor {
    #region Construction

    protected PropertyDescriptor innerDescriptor;
    /// <summary>
    /// The descriptor takes the inner descriptor's name so grid columns keep their identity;
    /// attributes, type and read-only state come from the inner one.
    /// </summary>
    public ResourceStateDescriptorBase(PropertyDescriptor descriptor) : base(descriptor.Name, null) { innerDescriptor = descriptor; }
    #endregion Construction

    /// <summary>
    /// Gets a collection of attributes for this member.
    /// </summary>
    public override AttributeCollection Attributes => innerDescriptor.Attributes;

    /// <summary>
    /// When overridden in a derived class, returns whether resetting an object changes its value.
    /// </summary>
    public override bool CanResetValue(object component) {
      return innerDescriptor.CanResetValue(component);
    }

    /// <summary>
    /// When overridden in a derived class, gets the type of the component this property is bound to.
    /// </summary>
    public override System.Type ComponentType => innerDescriptor.ComponentType;

    /// <summary>
    /// When overridden in a derived class, gets the current value of the property on a component.
    /// </summary>
    public override object GetValue(object component) {
      // Values are shown only for ResourceUsageRecord items that have an end time; every other
      // component, including other record types, yields null.
      ResourceUsageRecord lssr = component as ResourceUsageRecord;
      if (lssr != null && lssr.HasEndTime) {
        return innerDescriptor.GetValue(component);
      }
      return null;
    }

    /// <summary>
    /// When overridden in a derived class, gets a value indicating whether this property is read-only.
    /// </summary>
    public override bool IsReadOnly => innerDescriptor.IsReadOnly;

    /// <summary>
    /// When overridden in a derived class, gets the type of the property.
    /// </summary>
    public override System.Type PropertyType => innerDescriptor.PropertyType;

    /// <summary>
    /// When overridden in a derived class, resets the value for this property of the component to the default value.
    /// </summary>
    public override void ResetValue(object component) {
    }

    /// <summary>
    /// When overridden in a derived class, sets the value of the component to a different value.
    /// </summary>
    public override void SetValue(object component, object value) {
    }

    /// <summary>
    /// When overridden in a derived class, determines a value indicating whether the value of this property needs to be persisted.
    /// </summary>
    public override bool ShouldSerializeValue(object component) {
      // Persistence decisions are delegated, even though reset and set do nothing here.
      return innerDescriptor.ShouldSerializeValue(component);
    }
  }
}
