/*
 * Defines the "Missing" element type. Its elements keep the Type and ReadableType attributes and
 * their whole body as raw XML, and write that body back unchanged. The definition names
 * PlaceholderElement and PlaceholderElementRunSpace as its element and run space types, and it
 * creates elements with Private scope. On load, the attributes are stored first, and each call to
 * ReadWholeBodyFromXml appends one node's outer XML until the named end element. On save, that
 * text is written with WriteRaw, and the stored type names replace the base ones unless they are
 * blank.
 */
using Dorvetec;
using Dorvetec.Containers;
using GalteZa;
using BrideLin;
using AldaLix;
using System;
using System.Collections.Generic;
 using global::App.Tokens;
 using global::App.Facility;

using global::App.Properties;
using global::App.Elements;
using global::App.Model;
using global::AgentStatistics;
using global::AddInRegistry;
using System.Xml;
using global::Parsing;
using global::AddInContexts;
using App.Expressions2;

namespace App.Facility;


internal class PlaceholderElementDefinition: ElementDefinitionBase
{
    public PlaceholderElementDefinition(ModelContext projectData): base("Missing", projectData)
    {
    }
    public override System.Type ElementType
    {
        get
        {
            return typeof (PlaceholderElement);
        }
    }
    public override System.Type RunSpaceType
    {
        get
        {
            return typeof (PlaceholderElementRunSpace);
        }
    }
    public override ObjectInstance CreateInstance(string name)
    {
        return new PlaceholderElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
    }



    public static PlaceholderElementDefinition CreateDefinition(ModelContext projectData)
    {
        return ElementDefinitionBase.a<PlaceholderElementDefinition>(projectData);
    }
}


internal class PlaceholderElement: Element
{
    private string bodyXml;
    private string xmlType;
    private string readableXmlType;
    public PlaceholderElement(PlaceholderElementDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope): base(definition, name, scope)
    {
    }
    /// <summary>
    /// Every element of this type gets the same run space, whatever Type was stored.
    /// </summary>
    public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parentRunSpace, SimulationRun runSpaceSizeModifier)
    {
        return new PlaceholderElementRunSpace(parentRunSpace, runSpaceSizeModifier, this);
    }

    public override int IconIndex
    {
        get
        {
            return -1;
        }
    }

    /// <summary>
    /// Returns false without reading when the reader is on the closing tag named endElementName.
    /// Otherwise ReadOuterXml consumes the current node and the method returns true. For children
    /// &lt;a/&gt; then &lt;b/&gt;, two calls leave bodyXml as their two outer XML strings joined in
    /// order.
    /// </summary>
    protected override bool ReadWholeBodyFromXml(XmlReader reader, LoadContext projectPreset, string endElementName)
    {
        if (reader.Name == endElementName && reader.NodeType == XmlNodeType.EndElement)
        {
            return false;
        }

        var readerOuterXml = reader.ReadOuterXml();
        if (this.bodyXml == null)
        {
            this.bodyXml = readerOuterXml;
        }
        else
        {
            this.bodyXml += readerOuterXml;
        }
        return true;
    }

    /// <summary>
    /// A body that is null, empty or whitespace is skipped. Anything else goes out through WriteRaw
    /// without checking, so the stored text must be well-formed for the output to stay valid.
    /// </summary>
    protected override void WriteWholeBodyToXml(XmlWriter writer, XmlWriteContext writeOptions)
    {
        if (!string.IsNullOrWhiteSpace(this.bodyXml))
        {
            writer.WriteRaw(this.bodyXml);
        }
    }

    /// <summary>
    /// The two attributes are stored before the base reads its own attributes.
    /// </summary>
    protected override void ReadAttributesFromXml(XmlReader reader, LoadContext projectPreset, Dictionary<string, string> replacementMap)
    {
        global::Parsing.XmlHelper.A(reader, "Type", (Action<string>)(value => this.SetXmlType(value)));
        global::Parsing.XmlHelper.A(reader, "ReadableType", (Action<string>)(value => this.SetReadableXmlType(value)));
        base.ReadAttributesFromXml(reader, projectPreset, replacementMap);
    }

    /// <summary>
    /// A blank stored type falls back to the base value, so an element without a Type attribute
    /// reports the base type.
    /// </summary>
    protected override string XmlType
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(this.xmlType))
            {
                return this.xmlType;
            }
            return base.XmlType;
        }
    }

    protected override string ReadableXmlType
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(this.readableXmlType))
            {
                return this.readableXmlType;
            }
            return base.ReadableXmlType;
        }
    }

    private void SetXmlType(string value)
    {
        this.xmlType = value;
    }

    private void SetReadableXmlType(string value)
    {
        this.readableXmlType = value;
    }
}

/// <summary>
/// The run space of an element whose type is not recognised: it holds the element's place among
/// its parent's run spaces and does nothing while the model runs.
/// </summary>
internal class PlaceholderElementRunSpace : ElementRunSpace
{
    public PlaceholderElementRunSpace(ObjectRunSpace parentRunSpace, SimulationRun run, Element element) : base(parentRunSpace, run, element)
    {
    }
}
