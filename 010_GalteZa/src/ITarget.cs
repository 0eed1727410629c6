/*
 * Definition of a target: a value expression with lower and upper bound expressions, labels for
 * within, below and above the bounds or no value, true and false labels, a target type and unit
 * type, and read-only medium and high risk thresholds.
 */
namespace GalteZa
{
   public interface ITarget
   {
      string Name { get; set; }
      string DisplayName { get; set; }
      string DisplayFormat { get; set; }
      string Description { get; set; }
      string CategoryName { get; set; }
      string FullPathName { get; }
      TargetType TargetType { get; set; }
      DorvetecUnitType UnitType { get; set; }
      string ValueExpression { get; set; }
      string LowerBoundExpression { get; set; }
      string UpperBoundExpression { get; set; }
      string WithinBoundsLabel { get; set; }
      string BelowLowerBoundLabel { get; set; }
      string AboveUpperBoundLabel { get; set; }
      string NoValueLabel { get; set; }
      string TrueLabel { get; set; }
      string FalseLabel { get; set; }
      int MediumRiskThreshold { get; }
      int HighRiskThreshold { get; }
   }
}
