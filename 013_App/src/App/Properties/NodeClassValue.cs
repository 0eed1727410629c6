/*
 * Holds a property value that names a node definition and resolves it against the facility model.
 * CompileValue turns the entered text into referencedNode, which StringValue,
 * GetReferencedDefinition, bh and CollectReferencedObjects then read, so they reflect only the
 * latest compile. The grid item edits the raw text through GetRawValue and SetRawValue, and the
 * nested class writes restored values back through SetStringValue.
 */
namespace App.Properties
{
  using App.Containers;
  using App.Elements;
  using App.Facility;
  using App.Model;
  using AddInContexts;
  using PropertyGrid;
  using Dorvetec;
  using System;
  using ValueProviders;

  internal class NodeClassValue : PropertyInstance, IGridItemProvider
  {
    /// <summary>
    /// Null until CompileValue finds a matching node, and cleared at the start of every compile.
    /// </summary>
    private NodeObject referencedNode;

    public NodeClassValue(TransferNodeClassProperty property, TableRow row)
      : base(property, row)
    {
    }

    public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitions)
    {
      return new PropertyGridItem(Bv().Name, Bv().GetCategory(definitions), HXJ, b(definitions), PropertyGridFeel.list, Bv().GetDisplayName(definitions), Bv().GetDescription(definitions, false), new RestorableNameProperty(this, GetRawValue, SetRawValue));
    }

    public override string StringValue {
      get {
        // Once resolved, the registry's reference name is shown, or the node's own Name when there
        // is no facility model; otherwise the raw text is shown.
        if (referencedNode != null)
        {
          FacilityModel facility = HXm;
          if (facility != null)
            return facility.GetDefinitionRegistry().GetReferenceNameForDefinition(referencedNode);
          return referencedNode.Name;
        }
        return base.HXJ;
      }
      set => base.HXJ = value;
    }

    public override string CompileValue()
    {
      bc();
      // Cleared first so that a failed lookup never leaves a node from an earlier compile in
      // place.
      referencedNode = null;
      var name = o(HXF);
      // A null return means the value compiled without error; a string return is the error
      // message.
      if (n(null))
      {
        if (Bv().RequiredValue)
          return ResourceStrings.MC();
        return null;
      }
      // Only a name with no dot is looked up: "Pump" splits into one part and is searched, while
      // "Lib.Pump" splits into two, is skipped, and ends in the nx error.
      if (name.Split('.', StringSplitOptions.None).Length == 1)
      {
        FacilityModel facility = HXm;
        if (facility.Runtime != null)
        {
          referencedNode = facility.FindDefinition(name, false) as NodeObject;
          if (referencedNode != null)
            referencedNode = facility.GetDefinitionRegistry().B(referencedNode) as NodeObject;
        }
      }
      if (referencedNode == null)
        return ResourceStrings.nx();
      return null;
    }

    public NodeObject GetReferencedDefinition() { return referencedNode; }

    public NodeObject bh() => GetReferencedDefinition();

    public override void UpdateForParentObjectLibraryDefinitionChange(FacilityModel definition, ChangeKind kind)
    {
      if (kind == ChangeKind.DELETED && (object)definition == (object)referencedNode)
      {
        NodeObject previous = referencedNode;
        I(null);
        NodeObject current = referencedNode;
        // The removal notice is sent only when the node is the same object by GUID but its update
        // count differs.
        if (previous != null && current != null && previous.HasSameGuid(current) && previous.GetUpdateCount() != current.GetUpdateCount() && BW() != null && BW().dvn != null)
        {
          var node = BW().dvn as ExternalNode;
          if (node != null)
            node.NotifyRemoved();
        }
      }
      base.UpdateForParentObjectLibraryDefinitionChange(definition, kind);
    }

    public override void CollectReferencedObjects(IReferenceCollector collector)
    {
      if (referencedNode != null)
        collector.ObjectReferenced(referencedNode);
      base.CollectReferencedObjects(collector);
    }

    private string GetRawValue() { return HXJ; }

    private void SetRawValue(string value) { HXJ = value; }

    private class RestorableNameProperty : ReferencePropertyItem<string>, IRestorableProperty
    {
      public RestorableNameProperty(PropertyInstance owner, Func<string> getter, Action<string> setter)
        : base(owner, getter, setter)
      {
      }

      public object SetRestorableProperty(object value, object context)
      {
        // The restored value must not be null, because ToString is called on it.
        return GetShowErrors().SetStringValue(value.ToString(), context, PropertyInstance.ChangeArgs.A());
      }
    }
  }
}
