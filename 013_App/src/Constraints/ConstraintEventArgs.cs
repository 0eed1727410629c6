/*
 * Immutable event data that pairs a constraint with a changed flag, both captured from the primary
 * constructor and read back through accessor methods.
 */
namespace Constraints;

using System;
using System.Runtime.CompilerServices;

#nullable disable
internal sealed class ConstraintEventArgs(ConstraintBase constraint, bool isChanged) : EventArgs
{
  private readonly ConstraintBase constraint = constraint;
  private readonly bool isChanged = isChanged;

  [SpecialName]
  public ConstraintBase Constraint() => constraint;

  [SpecialName]
  public bool IsChanged() => isChanged;
}
