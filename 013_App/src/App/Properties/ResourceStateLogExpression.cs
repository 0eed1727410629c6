namespace App.Properties {
  using System.Xml;
  using AddInContexts;
  using App.Facility;
  using ValueProviders;

  /// <summary>
  /// A Resource State Log Expression holds the values of the resource state log.
  /// </summary>
  internal class ResourceStateLogExpression : LogExpressionBase  {
    /// <summary>
    /// The start to the xml tag used for persisting to a file
    /// </summary>
    private const string XmlElementName = "ResourceStateLogExpression";
    #region Constructors

    /// <summary>
    /// Initializes a new instance of ResourceStateLogExpression.
    /// </summary>
    /// <param name="parent">The Model object parent of this instance.</param>
    public ResourceStateLogExpression(FacilityModel parent) : base(parent) { }
    #endregion Constructors

    #region common implementation

    protected override int GetLogExpressionCount(FacilityModel modelEntityParent) {
      return modelEntityParent.GetResourceStateExpressions().Count;
    }
    protected override bool HasNamedExpression(FacilityModel modelEntityParent, string expression) {
      // Names here are compared with ordinary string equality.
      return modelEntityParent.GetResourceStateExpressions().Find(expr => expr.GetName() == expression) != null;
    }
    /// <summary>
    /// Warning keys are formed from this prefix plus the expression specifics.
    /// </summary>
    protected override string WarningNomenPrefix => "ResourceStateLogExpression_";
    protected override string WarningHeading => ResourceStrings.afn();
    protected override string WarningContent => string.Format(ResourceStrings.afN(), GetName());
    protected override string ExpressionPropertyDescription => ResourceStrings.afm();
    protected override string LogExpressionXmlElement => XmlElementName;

    internal static ResourceStateLogExpression LoadFromXml(XmlReader reader, LoadContext log, FacilityModel modelEntityParent) {
      // Returns null when the reader is not on this element, letting the caller try other element
      // types.
      if (reader.Name == XmlElementName) {
        // The instance comes from the model's factory so it is attached to that model before its
        // XML is read.
        ResourceStateLogExpression expression = modelEntityParent.CreateTask();
        expression.ReadXml(reader, log);
        return expression;
      }
      return null;
    }
    #endregion
  }
}
