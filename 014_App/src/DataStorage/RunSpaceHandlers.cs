/*
 * Pairs a token run space with an optional change handler as an immutable value.
 */
using System;

namespace DataStorage;

internal struct RunSpaceHandlers
{
  public readonly global::App.Tokens.TokenRunSpace RunSpace;
  public readonly EventHandler<RunSpaceEventArgs>? RunSpaceChanged;

  public RunSpaceHandlers(global::App.Tokens.TokenRunSpace table, EventHandler<RunSpaceEventArgs>? onRowAllocatedEvent)
  {
    RunSpace = table;
    RunSpaceChanged = onRowAllocatedEvent;
  }

  /// <summary>
  /// Empty has a null run space, hidden behind a null-forgiving cast, and no handler.
  /// </summary>
  public static readonly RunSpaceHandlers Empty = new RunSpaceHandlers(null!, null);
}
