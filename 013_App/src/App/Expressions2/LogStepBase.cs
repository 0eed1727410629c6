/*
 * Base for step definitions that keep their XML instead of interpreting it. The Type and
 * ReadableType attributes are stored as read. The Properties element is kept as raw outer XML,
 * which WriteBodyToXml writes back unchanged, so that content survives a load and save.
 */
using Dorvetec;
using Dorvetec.Containers;
using GalteZa;
using BrideLin;
using System;

using System.Xml;
using AddInContexts;
using global::App.Tokens;
using global::App.Facility;
using Parsing;
using AgentStatistics;
using AddInRegistry;

namespace App.Expressions2;


internal abstract class LogStepBase<TDefinition>: DefinitionBase<TDefinition> where TDefinition: TypedStep<TDefinition>
{
    public LogStepBase(string name, ModelContext projectData): base(name, projectData)
    {
    }
    /// <summary>
    /// No fallback applies, so this is null until SetTypeName has run.
    /// </summary>
    protected override string TypeName
    {
        get
        {
            return this.typeName;
        }
    }

    /// <summary>
    /// A blank or whitespace value falls back to the base name.
    /// </summary>
    protected override string ReadableTypeName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(this.readableTypeName))
            {
                return this.readableTypeName;
            }
            return base.ReadableTypeName;
        }
    }

    protected override void WriteBodyToXml(XmlWriter writer, XmlWriteContext writeOptions)
    {
        if (!string.IsNullOrWhiteSpace(propertiesXml))
        {
            writer.WriteRaw(propertiesXml);
        }
    }

    protected override void ReadAttributesFromXml(XmlReader reader)
    {
        XmlHelper.A(reader, "Type", (Action<string>)(value => this.SetTypeName(value)));
        XmlHelper.A(reader, "ReadableType", (Action<string>)(value => this.SetReadableTypeName(value)));
        base.ReadAttributesFromXml(reader);
    }

    /// <summary>
    /// ReadOuterXml consumes the whole Properties element and moves the reader past it, and a
    /// second Properties element replaces the first. Returning false leaves any other element for
    /// the caller.
    /// </summary>
    protected override bool ReadBodyFromXml(XmlReader reader, LoadContext projectPreset)
    {
        if (reader.Name == "Properties")
        {
            this.propertiesXml = reader.ReadOuterXml();
            return true;
        }
        return false;
    }

    private void SetTypeName(string value)
    {
        typeName = value;
    }

    private void SetReadableTypeName(string value)
    {
        readableTypeName = value;
    }

    private string propertiesXml;
    private string typeName;
    private string readableTypeName;
}
