using System.Xml;
using App.Model;
using Parsing;
using PropertyGrid;
using ValueProviders;

namespace AddInRegistry;

/// <summary>
/// One named value passed to an import or export script, kept by the script that owns it and
/// saved inside that script's DataScriptParameter element.
/// </summary>
internal class ScriptParameter : IGridObject
{
    private readonly ScriptObjectBase owner;
    private string name;
    private string value;

    /// <summary>
    /// An empty parameter, filled when it is read from XML
    /// </summary>
    public ScriptParameter(ScriptObjectBase owner)
    {
        this.owner = owner;
    }

    public ScriptParameter(ScriptObjectBase owner, string name, string value)
    {
        this.owner = owner;
        this.name = name;
        this.value = value;
    }

    /// <summary>
    /// The parameter's name
    /// </summary>
    public string GetName() => name;

    /// <summary>
    /// The parameter's value, which may hold tokens the owner expands
    /// </summary>
    public string GetValue() => value;

    /// <summary>
    /// Writes the name and value as attributes of the element the owner has opened
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        XmlHelper.B(writer, "Name", name);
        XmlHelper.B(writer, "Value", value);
    }

    /// <summary>
    /// Reads the name and value from the attributes of the current element
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        XmlHelper.A(reader, "Name", (string text) => name = text);
        XmlHelper.A(reader, "Value", (string text) => value = text);
    }

    public string GetGridObjectClassName() => "Parameter";

    public string GetGridObjectDescription() => string.Empty;

    public string GetGridObjectInstanceName() => name;

    /// <summary>
    /// The parameter's row in the script's parameter list: its name and its value, both edited in
    /// place.
    /// </summary>
    public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
    {
        items.Add(new PropertyGridItem("Name", (PropertyGridItem)null, name, null, Dorvetec.PropertyGridFeel.edit, string.Empty,
            new GridPropertyBase<string>(() => name, text => name = text)));
        items.Add(new PropertyGridItem("Value", (PropertyGridItem)null, value, null, Dorvetec.PropertyGridFeel.edit, string.Empty,
            new GridPropertyBase<string>(() => value, text => value = text)));
        return items;
    }
}
