/*
 * Event data that carries the token run space an event refers to.
 */
using System;
namespace DataStorage;

internal class RunSpaceEventArgs : EventArgs
{
  public readonly global::App.Tokens.TokenRunSpace EventRunSpace;

  public RunSpaceEventArgs(global::App.Tokens.TokenRunSpace runSpace)
  {
    EventRunSpace = runSpace;
  }
}
