/*
 * A property definition registered as "MissingProperty" that keeps its whole XML as a string.
 * Reading first calls a with the same arguments and then stores ReadOuterXml; writing emits that
 * string unchanged with WriteRaw. Its instances are RawXmlElement objects.
 */
using Dorvetec;
using Dorvetec.Containers;
using GalteZa;
using BrideLin;
using System;
using System.Xml;
using global::App.Facility;
using Parsing;
using global::AddInContexts;
using App.Model;

namespace App.Properties;


[PropertyDefinitionName("MissingProperty")]
internal class PlaceholderPropertyDefinition: PropertyDefinition
{
    private String rawXml;
    public PlaceholderPropertyDefinition(String name): base(name)
    {
    }


    public override PropertyInstance CreateInstance(TableRow parent)
    {
        return new RawXmlElement(this, parent);
    }


    protected override void ReadFromXml(XmlReader reader, LoadContext projectPreset, PropertyDefinitionSet searchData, INameValidator scope)
    {
        this.a(reader, projectPreset, searchData, scope);
        rawXml = reader.ReadOuterXml();
    }


    public override void WriteToXml(XmlWriter writer, XmlWriteContext writeOptions, PropertyDefinitionSet searchData)
    {
        writer.WriteRaw(rawXml);
    }
}
