/*
 * Holds a facility's scripted step definitions as a bindable list and mirrors inserts and removals
 * on the owning FacilityModel. It writes and reads the steps under a ScriptedSteps XML element,
 * together with the facility's debugging flag.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml;
using App.Inventory;
using App.Facility;
using App.Support2;
using Parsing;

namespace AddInContexts;

class ScriptedStepList(FacilityModel ownerProjection) : BindingList<ScriptedStep>
{
    public const string StepsElementName = "ScriptedSteps";

    public FacilityModel Host() => ownerProjection;

    protected override object AddNewCore()
    {
        // Without a script context no step is created and null is returned. Otherwise
        // MakeUniqueName derives a name from "MyStep", checked against the existing step names.
        if (this.Host().ScriptContext is null) return null;
        var newStep = new ScriptedStep(NameValidator.MakeUniqueName("MyStep", this.ContainsStep), this.Host(), this.Host().ScriptContext);
        this.Add(newStep);
        return newStep;
    }

    protected override void InsertItem(int index, ScriptedStep item)
    {
        base.InsertItem(index, item);
        // The host is told about the item only after the base list holds it at index.
        this.Host().RemoveSignalAt(item, index);
    }

    protected override void RemoveItem(int index)
    {
        var removeMe = base[index];
        // A step still used by instances stays in the list, and no notice is given.
        if (removeMe.GetInstances().Count > 0) return;

        OnListChanged(new ListItemChangedArgs(removeMe, index));
        base.RemoveItem(index);
        this.Host().DeleteSignal(removeMe);
    }

    public void SaveSteps(XmlWriter writer, XmlWriteContext parentDefinition) 
    {
        // Nothing is written when there are no steps and debugging is off, so such a model has no
        // ScriptedSteps element.
        if (this.Count > 0 || this.Host().IsDebuggingEnabled())
        {
            writer.WriteStartElement(StepsElementName);
            XmlHelper.WriteBool(writer, "EnableDebugging", this.Host().IsDebuggingEnabled());
            foreach (var step in this) step.WriteXml(writer, parentDefinition);
            writer.WriteEndElement();
        }
    }

    public bool LoadSteps(XmlReader reader, LoadContext loader, FacilityModel parent)
    {
        void set(XmlReader sR)
        {
            // Reads the EnableDebugging value that SaveSteps writes and applies it to the given
            // parent.
            XmlHelper.ReadBool(sR, "EnableDebugging", sV => parent.SetDebuggingEnabled(sV));
        }
        bool readItem(XmlReader sR)
        {
            return ScriptedStep.CreateFromXml(reader, loader, parent) is not null;
        }
        return XmlHelper.ReadElement(reader, StepsElementName, set, readItem);
    }

    bool ContainsStep(string name) => this.Any(step => step.Name == name);
}
