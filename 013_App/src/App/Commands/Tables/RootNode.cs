/*
 * Top node listing the expression functions of a running object's facility model. It has no value
 * of its own. Its children, one ExpressionValueNode per child query of the model, are created the
 * first time SubItems is read. UpdateValue forwards to them only after they exist.
 */
using System.Collections.Generic;
using App.Expressions3;
using App.Facility;
using App.Support2;
using App.ViewStates;
using ValueProviders;

namespace App.Commands.Tables
{
  internal class RootNode : IValueNode
  {
    public RootNode(ObjectRunSpace entity, IUnitContext runner)
    {
      this.entity = entity;
      this.context = runner;
    }

    public string Name => LocalizedStrings.ExpressionFunctionsWatchNodeName();

    public string DisplayValue4 => null;

    string IValueNode.Value => DisplayValue4;
    string IValueNode.DisplayValue => DisplayValue4;
    IList<IValueNode> IValueNode.Items => SubItems;
    IList<IValueNode> IValueNode.Children => SubItems;

    public IList<IValueNode> SubItems
    {
      get
      {
        if (this.subItems == null)
        {
          this.subItems = new List<IValueNode>();
          // The cast requires the object's definition to be a FacilityModel. The query list is
          // read once, so queries added later do not appear.
          foreach (ExpressionFunctionItem attribute in ((FacilityModel)this.entity.Definition.definition).GetChildQueries())
          {
            this.subItems.Add(new ExpressionValueNode(attribute, this.entity, this.context));
          }
        }
        return this.subItems;
      }
    }

    public ColumnKind Type => ColumnKind.cmy;

    public bool ValueChanged => false;

    public void UpdateValue(bool forceUpdate)
    {
      // Before SubItems is first read there are no children, and an update does nothing.
      if (this.subItems != null)
      {
        this.subItems.ForEach(delegate(IValueNode item)
        {
          item.UpdateValue(forceUpdate);
        });
      }
    }

    private readonly ObjectRunSpace entity;

    private readonly IUnitContext context;

    private List<IValueNode> subItems;
  }
}
