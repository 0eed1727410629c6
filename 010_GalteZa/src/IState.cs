/*
 * Named state with a numeric value that can be read or set.
 */
using System;

namespace GalteZa
{
  public interface IState
  {
    String Name { get; }
    double StateValue { get; set; }
  }
}
