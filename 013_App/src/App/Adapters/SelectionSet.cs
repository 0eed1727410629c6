/*
 * Holds the commands a selection can choose from, the active one, and a query result, and disposes
 * that result when the set is disposed.
 */
using System;
using Querying;

namespace App.Adapters
{
  internal class SelectionSet : ISelectionSource, IDisposable
  {
    /// <summary>
    /// Starts as an empty array, so PossibleSelections is non-null until SetPossibleSelections is
    /// called.
    /// </summary>
    private ICommandInfo[] possibleSelections = Array.Empty<ICommandInfo>();
    private ICommandInfo activeSelection;
    private QueryResult2<object> items;

    public ICommandInfo[] PossibleSelections
    {
      get
      {
        return this.possibleSelections;
      }
    }

    /// <summary>
    /// Stores the array reference as given. A null argument is accepted, and PossibleSelections
    /// then returns null.
    /// </summary>
    public void SetPossibleSelections(ICommandInfo[] selections)
    {
      this.possibleSelections = selections;
    }

    public ICommandInfo ActiveSelection
    {
      get
      {
        return this.activeSelection;
      }
      set
      {
        this.activeSelection = value;
      }
    }

    internal QueryResult2<object> Items
    {
      get
      {
        return this.items;
      }
      set
      {
        this.items = value;
      }
    }

    public void Dispose() {
      this.Items?.Dispose();
    }
  }
}
