/*
 * Defines a boolean property type on top of the integer property definition. The default is stored
 * as the text "False" or "True", and the default is shown in the property grid as a list. Allowed
 * values come from a value provider, and the boolean property instances are created with this
 * definition as their template.
 */
namespace Properties;

[Dorvetec.Containers.PropertyDefinitionName("BooleanProperty")]
internal class BooleanPropertyDefinition : ParameterGrid.IntegerPropertyDefinition, GalteZa.IBooleanPropertyDefinition, GalteZa.IPropertyDefinition
{
public BooleanPropertyDefinition(string v) : base(v, Dorvetec.DorvetecEnums.NumericDataType.None)
{
this.defaultText = "False";
this.dataFormat = Dorvetec.DataFormat.Bool;
}

[System.Reflection.Obfuscation(Exclude = true)]
public bool DefaultBooleanValue
{
// The getter is true only when the stored text matches "True"; any other text reads false. The
// setter writes one of the two texts and raises a change notification.
get
{
return Native.Interop.StringUtil.AreEqual(this.defaultText, "True");
}
set
{
this.defaultText = (value ? "True" : "False");
this.OnPropertyChanged("DefaultBooleanValue", null);
}
}

public override global::App.Model.PropertyInstance CreateInstance(Outflow.AttachmentParent v)
{
return new BooleanPropertyInstance(this, v);
}

public override Notifications.GridItem GetGridItemProperties(Outflow.GridContext v)
{
return new Notifications.GridItem(this.Name, this.CategoryName, this.DefaultString, "False",
Dorvetec.PropertyGridFeel.list, this.GetDisplayName(v), this.Description,
new Outflow.PropertyDescriptorBase<string>(new System.Func<string>(this.GetDefaultString), new System.Action<string>(this.SetDefaultString), new System.Func<string[]>(this.GetAllowedValues)));
}

public override string GetGridObjectClassName()
{
return global::Extensibility.StringResources.BooleanPropertyClassName();
}

public override string GetGridObjectDescription()
{
return global::Extensibility.StringResources.BooleanPropertyDescription();
}

internal override App.Utilities.ILookupValueProvider ValueProvider
{
get
{
// Each read builds a new provider wrapping this definition.
return new App.Providers.BooleanValueProvider(this);
}
}

public override System.Type NativeObjectType
{
get
{
return typeof(bool);
}
}

private string GetDefaultString()
{
return this.DefaultString;
}
private void SetDefaultString(string v)
{
this.DefaultString = v;
}
private string[] GetAllowedValues()
{
// Passes null as the model; BooleanValueProvider ignores its argument.
return this.valueProvider.GetValuesUnder(null);
}
}
