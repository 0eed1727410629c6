/*
 * Holds an enum-typed property on a table row as stored text, and turns that text into a number
 * (RealValue) and a System.Enum (SelectedEnumValue). CompileValue reads the text by first matching
 * the definition's labels, then a reference check, then the enum type's own names. It returns null
 * on success or a resource string otherwise. StringValue maps the compiled number back to its
 * label. GetDoubleValue gets run-space values from an execution context and converts the evaluated
 * enum to int. The property grid edits the raw text through the private accessors at the end.
 */
#pragma warning disable 0028
#nullable disable
namespace App.Storage
{
internal class EnumPropertyItem: global::App.Properties.NumericProperty, global::PropertyGrid.IGridItemProvider
{
public System.Enum SelectedEnumValue;
public EnumPropertyItem(EnumPropertyDefinition aa,App.Model.TableRow ab): base(aa,ab)
{
EnumPropertyDefinition ac= (EnumPropertyDefinition)Bv();
// Gives SelectedEnumValue the definition's default, so GetObjectValue has a value before any
// compile.
SelectedEnumValue= ac.GetDefaultEnumValue();
}
public override global::PropertyGrid.PropertyGridItem GetGridItemProperties(App.Model.PropertyDefinitionSet aa)
{
// The stored text HXJ is the grid value, and edits go through GetStoredString and SetStoredString,
// so the grid changes text rather than the enum.
return new global::PropertyGrid.PropertyGridItem(Bv().Name,Bv().GetCategory(aa),(object)HXJ,(object)b(aa),Dorvetec.PropertyGridFeel.list,Bv().GetDisplayName(aa),Bv().GetDescription(aa,false),new global::ValueProviders.ReferencePropertyItem<string>((App.Model.PropertyInstance)this,GetStoredString,SetStoredString,GetListValueChoices,GetCandidatePropertyReferences));
}
public override object GetNativeObject()
{
return HXJ;
}
public override object GetObjectValue
{
get
{
return SelectedEnumValue;
}
}
public override void UpdateForNewPropertyDefinition()
{
// A new definition resets the stored text to its default, which is then recompiled because
// ShouldRecompileWhenGivenNewDefinition is true.
HXJ= Bv().DefaultString;
}
public override bool ShouldRecompileWhenGivenNewDefinition
{
get
{
return true;
}
}
public override bool CanChangeValueDueToDefaultChange
{
get
{
return true;
}
}
public override global::PropertyGrid.PropertyReference[] GetCandidatePropertyReferences()
{
// Only enum definitions whose Ca() type equals this one's count as matches, through
// IsMatchingEnumType.
return A(typeof(EnumPropertyDefinition),IsMatchingEnumType);
}
public override string StringValue
{
get
{
// CompileValue leaves RealValue at -1 when nothing matched, so negative values show the base text.
if (IsAReference()==false && RealValue >= 0)
{
EnumPropertyDefinition ac= (EnumPropertyDefinition)Bv();
// The name is found by the value's position in the value array, which is bounds-checked because RealValue may come from a definition that has since changed.
int ae= System.Array.IndexOf(ac.GetEnumValues(),(int)RealValue);
if (ae >= 0 && ae < ac.GetLabels().Length)
{
string ad= ac.GetLabels()[ae];
if (string.IsNullOrEmpty(ad)==false)
return ad;
}
}
return base.StringValue;
}
set
{
base.StringValue= value;
}
}
public override string CompileValue()
{
bc();
// Starts at -1 so every path that finds no value leaves that marker.
RealValue= -1;
EnumPropertyDefinition ac= (EnumPropertyDefinition)Bv();
int[] ab= ac.GetEnumValues();
int ad= 0;
// Labels and values match by position: with labels {"Low","High"}, values {0,5} and text "High",
// ad is 1, so RealValue becomes 5.
foreach (string at in ac.GetLabels())
{
if (global::Csv.NameComparer.a(HXF,at))
{
RealValue= ab[ad];
SelectedEnumValue= (System.Enum)System.Enum.ToObject(ac.Ca(),(int)RealValue);
return null;
}
ad++;
}
string ab2= o(HXF);
// Empty text returns a message string; null returns mean success.
if (ab2=="")
return global::AddInContexts.ResourceStrings.MC();
// A true result returns success with RealValue still -1.
if (A<EnumPropertyDefinition>(ab2,App.Model.PropertyInstance.PropertyFlags.fbF))
return null;
// Dotted text is rejected before any name lookup on the enum type.
if (ab2.Contains("."))
return global::AddInContexts.ResourceStrings.nK();
if (System.Enum.IsDefined(ac.Ca(),ab2))
SelectedEnumValue= (System.Enum)System.Enum.Parse(ac.Ca(),ab2);
else
return global::AddInContexts.ResourceStrings.nx();
string[] ad2= System.Enum.GetNames(ac.Ca());
int ad3= 0;
// RealValue is taken from the definition's values at the index of the matching name, so both
// arrays must share one order; if none matches, RealValue stays -1.
foreach (string at in ad2)
{
if (global::Csv.NameComparer.a(ab2,at))
{
RealValue= ab[ad3];
break;
}
ad3++;
}
return null;
}
public System.Enum GetEnumValue(global::AutoCompleteProviders.IRunSpaceContext aa,App.Facility.ObjectRunSpace ab)
{
return GetEnumValue(aa,ab,-1);
}
public System.Enum GetEnumValue(global::AutoCompleteProviders.IRunSpaceContext aa,App.Facility.ObjectRunSpace ab,int ac)
{
return (System.Enum)base.A(aa,ab,ac);
}
public override double GetDoubleValue(GalteZa.IExecutionContext aa)
{
global::AutoCompleteProviders.IRunSpaceContext aa2= null;
App.Facility.ObjectRunSpace ab= null;
int ac= -1;
// Other context types evaluate with null run spaces and scope -1.
global::App.Memory.ExecutionContextBase ad= aa as global::App.Memory.ExecutionContextBase;
if (ad!=null)
{
ad.ThrowIfCrossThread();
aa2= ad.GetModelObject();
ab= ad.GetParentObject();
ad.GetForeignObject();
ac= ad.GetScopeLevel();
}
System.Enum ae= GetEnumValue(aa2,ab,ac);
try
{
// Any failed conversion yields 0 instead of an exception.
return (int)System.Convert.ChangeType(ae,typeof(int));
}
catch
{
return 0;
}
}
public override void SetCultureInvariantStringValue(string aa,App.Model.PropertyInstance.ChangeArgs ab)
{
EnumPropertyDefinition ac= (EnumPropertyDefinition)Bv();
// Only for change source fbB is the text first rewritten by the definition with fbc.
if (ab.fbC == App.Model.PropertyInstance.ChangeSource.fbB)
{
aa= ac.A(aa,ab.fbc);
}
base.SetCultureInvariantStringValue(aa,ab);
}
internal override bool IsEquivalentForCopyTo(App.Model.PropertyInstance aa)
{
// Copies count as equivalent only when both definitions have the same Ca() type.
return base.IsEquivalentForCopyTo(aa) && (Bv() as EnumPropertyDefinition).Ca() == (aa.Bv() as EnumPropertyDefinition).Ca();
}
/// <summary>
/// The value's text; the same as StringValue.
/// </summary>
public string ValueString
{
get
{
return StringValue;
}
set
{
StringValue= value;
}
}
/// <summary>
/// The text as stored, before it is read as one of the enum's names.
/// </summary>
public string OriginalValueString
{
get
{
return RawValue;
}
}
/// <summary>
/// The text as entered; setting it sets the value's text.
/// </summary>
public string Expression
{
get
{
return ExpressionText;
}
set
{
StringValue= value;
}
}
/// <summary>
/// The definition's default; setting it gives this instance that value, as files from before the
/// default changed hold it.
/// </summary>
public string DefaultString
{
get
{
return Bv().DefaultString;
}
set
{
StringValue= value;
}
}
/// <summary>
/// The enum's numeric value in the given run spaces.
/// </summary>
public double Evaluate(global::AutoCompleteProviders.IRunSpaceContext context,App.Facility.ObjectRunSpace objectRunSpace)
{
// Evaluate and GetNumericValue both make the same GetDoubleValue call.
return GetDoubleValue(context,objectRunSpace);
}
public double GetNumericValue(global::AutoCompleteProviders.IRunSpaceContext context,App.Facility.ObjectRunSpace objectRunSpace)
{
return GetDoubleValue(context,objectRunSpace);
}
private string GetStoredString()
{
return HXJ;
}
private void SetStoredString(string aa)
{
HXJ= aa;
}
private string[] GetListValueChoices()
{
return GetListValues();
}
private bool IsMatchingEnumType(App.Model.PropertyDefinition aa)
{
return (aa as EnumPropertyDefinition).Ca() == (Bv() as EnumPropertyDefinition).Ca();
}
}
}
