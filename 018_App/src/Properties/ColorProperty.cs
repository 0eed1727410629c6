using System.Drawing;
using App.Sessions;
using PooledBuffers;
using ReplicationResolution;
using App.Processing;
using Extensibility;
using Outflow;
using LibraryServices;
using Notifications;
using GridData;
using ParameterGrid;
using Dorvetec;
using ColorConverter = LibraryServices.ColorConverter;
using AssociatedObject = App.Facility.ObjectRunSpace;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using ExpressionResult = Engine.ExpressionValue;

namespace Properties;

internal class ColorProperty : DataElement
{
    private Color color = Color.Empty;

    ////////////////////////////////Constructor///////////////
    public ColorProperty(ColorContext owner, ElementOwner container) : base(owner, container)
    { }

    ///////////////////////////////Class Methods//////////////
    public override object GetNativeObject()
    {
        return color;
    }

    public override bool SetNativeObject(object nativeObject)
    {
        // Accept a Color directly
        if (nativeObject is Color)
        {
            color = (Color)nativeObject;
        }
        // Also accept a string and let string parsing determine the color
        else if (nativeObject is string)
        {
            color = ColorConverter.getRelaxedColorFromString((string)nativeObject);
        }
        else
        {
            // Any other type is rejected and the stored color is left unchanged.
            return false;
        }
        Color newColor;
        // If the converter supplies a replacement color, keep that instead of the value just set.
        if (ColorConverter.walkColorTree(color, out newColor))
        {
            color = newColor;
        }
        return true;
    }

    public override object GetObjectValue
    {
        get { return color; }
    }

    public override string CompileValue()
    {
        ClearPartialChanges();
        // Reset first so a blank value, an expression or unparsable text all leave the stored
        // color empty.
        color = Color.Empty;

        // Fetch the raw text from the owner object
        string stringRepresentation = GetRawText(StoredText);

        // Check for blank, which means no value set
        if (this.ClearIfBlankValue(null))
        {
            // We're blank.  If the property isn't required, that's not an error.
            if (GetMetaData().RequiredValue)
            {
                return StringResources.ValueRequired();
            }
            // the color was not required, so it's o.k.
            return null;
        }

        // This is a runtime expressionable property so we will allow expressions in it.
        //  If the user typed in an expression then don't bother with anything else, we'll handle it at run time.
        if (this.ResolveLeftBraceExpression<ColorContext>(stringRepresentation, Attachment.ExpressionSupport.Runtime) == true)
        {
            // The expression is resolved at run time, so the stored color stays empty here.
            return null;
        }

        //  Otherwise, see if we can parse it as a color
        color = ColorConverter.getRelaxedColorFromString(stringRepresentation);
        // An empty result is the only sign that the text was not a color.
        if (color != Color.Empty)
        {
            return null;
        }
        // Couldn't parse it as a color, complain to the user.
        return StringResources.InvalidColor();
    }

    public override string StringValue
    {
        get
        {
            if (ColorConverter.walkColorTree(color))
            {
                return color.Name;
            }
            if (!(color.IsEmpty))
            {
                // Alpha is left out, so a translucent color shows the same as its opaque form,
                // e.g. "255, 128, 0".
                return $"{color.R}, {color.G}, {color.B}";
            }
            return base.StringValue;
        }
        set { base.StringValue = value; }

    }

    protected override ExpressionResult GetValueCore(IObjectRunContext model, AssociatedObject info, ElementRunSpaceBase trans, ElementRunSpaceBase rowTrans, bool rawValue)
    {
        // Packs the color into one 32-bit ARGB integer and returns it as a double. For example,
        // opaque red is 0xFFFF0000, which gives -65536, and an empty color gives 0.
        return (double)color.ToArgb();
    }

    public Color ResolveColor(IObjectRunContext model, AssociatedObject info)
    {
        if (this.ValueExpression == null || this.GetExpressionMode() == Operational.No)
        {
            return color;
        }
        // Only a ColorProperty result is used. Anything else falls back to the compiled color.
        if (this.EvaluateValue(model, info, -1, true, false) is ColorProperty advancedValue)
        {
            return advancedValue.color;
        }
        return color;
    }

    public override GridItem GetGridItemProperties(ChildWriteScope context)
    {
        return new GridItem(GetMetaData().Name, GetMetaData().GetCategory(context), StringValue, Allowed(context), PropertyGridFeel.editlist, GetMetaData().GetDisplayName(context), GetMetaData().GetDescription(context, false), new ListEditorDescriptor<string>(this, new System.Func<string>(GetStringValue), new System.Action<string>(SetStringValue), null, new System.Func<ReferenceEntry[]>(GetCandidatePropertyReferences)));
    }

    protected override PropertyGridFeel Feel => PropertyGridFeel.color;

    private string GetStringValue()
    {
        return StringValue;
    }

    private void SetStringValue(string val)
    {
        StringValue = val;
    }
}
