namespace App.Bindings {
  using System.Xml;
  using AddInContexts;
  using App.Expressions2;
  using App.Facility;
  using App.Properties;

  /// <summary>
  /// Defines the collection of resource state log expressions.
  /// This acts as a type safe mechanism for denoting that these expressions represent the state of the
  /// resource.
  /// </summary>
  internal class ResourceStateExpressionList: LogExpressionCollection<ResourceStateLogExpression> {
    #region construction
    /// <summary>
    /// Initializes a new, empty instance of the ResourceStateExpressionList class with an optional parent.
    /// </summary>
    /// <param name="parent">The parent of this instance.</param>
    public ResourceStateExpressionList(FacilityModel parent) : base(parent) { }
    #endregion construction

    /// <summary>
    /// Element name that wraps the whole list when saved as XML.
    /// </summary>
    protected override string LogExpressionsXmlElement => "ResourceStateLogExpressions";

    protected override ResourceStateLogExpression CreateFromXml(XmlReader reader, LoadContext log) {
      return ResourceStateLogExpression.LoadFromXml(reader, log, Model);
    }
    protected override ResourceStateLogExpression CreateLogExpression(FacilityModel parent) {
      return new ResourceStateLogExpression(parent);
    }
    /// <summary>
    /// Changes, insertions and removals are forwarded to the owning model's ResourceStates; with no
    /// model they are ignored and removal returns null.
    /// </summary>
    protected override void NotifyLogExpressionChanged(ResourceStateLogExpression expr, int index) {
      Model?.ResourceStates.ProcessRemoval(expr, index);
    }
    protected override void NotifyLogExpressionInserted(ResourceStateLogExpression expr, int index, object indicator) {
      Model?.ResourceStates.ProcessInsertion(expr, index, indicator);
    }

    /// <summary>
    /// The returned object is kept by the caller and handed back on insertion so removed row values
    /// can be restored.
    /// </summary>
    protected override object NotifyLogExpressionRemoved(ResourceStateLogExpression expr) {
      return Model?.ResourceStates.ProcessChange(expr);
    }
  }
}
