/*
 * Declares one Faulted event that implementers raise with standard EventHandler arguments.
 */
using System;

namespace FenleVio;

public interface IFaultable
{
  event EventHandler Faulted;
}
