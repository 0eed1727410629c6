using System;
using System.Collections.Generic;
using System.Linq;
using Logs;

namespace Allocation
{
  /// <summary>
  /// Represents the run-time state of an allocation batch.
  /// </summary>
  internal sealed class AllocationBatch
  {
    private readonly global::AddInRegistry.SimulationRun host;
    private readonly List<AllocationLine> lines;
    private readonly List<AllocationLine> sortedLines;
    private App.Tokens.TokenRunSpace source;
    private App.Facility.ObjectRunSpace target;
    private App.Inventory.BillOfMaterialsGroupRunSpace runSpace;
    private string key;
    private bool sortedLinesFilled;

    /// <summary>
    /// Creates a new instance of the <see cref="AllocationBatch"/> class.
    /// </summary>
    /// <param name="runner">The allocation host.</param>
    public AllocationBatch(global::AddInRegistry.SimulationRun runner)
    {
      // Starts empty rather than null so GetKey never returns null before the first Assign.
      key = string.Empty;
      host = runner;
      lines = new List<AllocationLine>();
      sortedLines = new List<AllocationLine>();
    }

    /// <summary>
    /// Assigns the state of this object.
    /// </summary>
    /// <param name="entity">The source token.</param>
    /// <param name="materialNeed">The target object.</param>
    /// <param name="billOfMaterialsGroupRunSpace">The group run-space.</param>
    /// <param name="logisticsRequestName">The request key.</param>
    internal void Assign(App.Tokens.TokenRunSpace entity, App.Facility.ObjectRunSpace materialNeed, App.Inventory.BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string logisticsRequestName)
    {
      this.source = entity;
      this.target = materialNeed;
      this.runSpace = billOfMaterialsGroupRunSpace;
      this.key = logisticsRequestName;
    }

    /// <summary>
    /// Gets the source token.
    /// </summary>
    public App.Tokens.TokenRunSpace GetSource()
    {
      return source;
    }

    /// <summary>
    /// Gets the target object.
    /// </summary>
    public App.Facility.ObjectRunSpace GetTarget()
    {
      return target;
    }

    /// <summary>
    /// Gets the group run-space that identifies the active bill of materials group.
    /// </summary>
    public App.Inventory.BillOfMaterialsGroupRunSpace RunSpace
    {
      get { return runSpace; }
    }

    /// <summary>
    /// Gets the request key.
    /// </summary>
    public string GetKey()
    {
      return key;
    }

    /// <summary>
    /// Adds a new line to the line collection.
    /// </summary>
    /// <param name="materialElement">
    /// The requirement of the line.
    /// </param>
    /// <returns>
    /// The new line state.
    /// </returns>
    internal AllocationLine AddLine(QuantityRangeRequirement materialElement)
    {
      // The line comes from the host's pool and is bound to this batch, so it must go back through
      // Release and not be kept after the batch is returned.
      var result = host.GetLinePool().Rent(this, materialElement);
      this.lines.Add(result);
      // The index is the insertion order and breaks ties when sorting, so lines with equal
      // priority keep the order they were added in.
      result.SetIndex(lines.Count - 1);
      // Marks the sorted copy as stale so the next Allocate rebuilds it with the new line
      // included.
      sortedLinesFilled = false;
      return result;
    }

    // The line is added under the names the App's material steps and constraints call it by.
    internal AllocationLine AddRequest(QuantityRangeRequirement materialElement) => AddLine(materialElement);

    /// <summary>
    /// Allocates the lines of this batch from inventory.
    /// </summary>
    /// <param name="allowPartialAllocation">
    /// The allow partial allocation value.
    /// </param>
    /// <returns>
    /// A value indicating whether the batch was allocated.
    /// </returns>
    internal bool Allocate(Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType allowPartialAllocation)
    {
      List<AllocationLine> needs;
      // A single line needs no ordering, so the sort is skipped.
      if (lines.Count == 1)
      {
        needs = lines;
      }

      else if (this.HasPriorityLine())
      {
        // The copy is rebuilt only after lines change, but it is sorted on every call because
        // CanAllocate can give a different answer from one call to the next.
        if (!sortedLinesFilled)
        {
          sortedLines.Clear();
          sortedLines.AddRange(lines);
          sortedLinesFilled = true;
        }
        sortedLines.Sort(GetLineComparer());
        needs = sortedLines;
      }
      else
      {
        needs = lines;
      }
      bool result = false;
      int allocationCountTrue = 0;
      for (int i = 0; i < needs.Count; i++)
      {
        var need = needs[i];
        if (!need.IsSatisfied())
        {
          // A preferred line is tried with relaxed restriction; a line that is not preferred is
          // tried only when its request allows strict allocation for this source and target.
          bool isPreferred = need.CanAllocate();

          Dorvetec.Engine.Materials.Inventory.AllocationRestrictionType test;
          if (!isPreferred && need.GetRequest().IsSatisfied(source, target) != false)
          {
            test = Dorvetec.Engine.Materials.Inventory.AllocationRestrictionType.Strict;
          }
          else
          {
            test = Dorvetec.Engine.Materials.Inventory.AllocationRestrictionType.Relaxed;
          }

          if (isPreferred || test == Dorvetec.Engine.Materials.Inventory.AllocationRestrictionType.Strict)
          {
            {
              // The first line that allocates ends the loop, so at most one line in the batch is
              // allocated per call.
              if (need.TryAllocate(test, allowPartialAllocation))
              {
                result = true;
                // Every other unsatisfied line, both before and after the winner, gets both flags
                // set to true, so its incomplete groups are handled with relaxed and release-all
                // set.
                for (int j = 0; j < i; j++)
                {
                  if (!needs[j].IsSatisfied())
                  {
                    needs[j].ApplyFlags(true, true);
                  }
                }

                for (int j = i + 1; j < needs.Count; j++)
                {
                  if (!needs[j].IsSatisfied())
                  {
                    needs[j].ApplyFlags(true, true);
                  }
                }

                break;
              }
            }
          }
          else
          {
            // A line that cannot be tried gets both flags set to false.
            need.ApplyFlags(false, false);
          }
        }
        else
        {
          // Only counts lines passed before a successful allocation stops the loop; it reaches the
          // line count only when every line was already satisfied.
          allocationCountTrue++;
        }
      }

      // A batch whose lines were all satisfied before this call counts as allocated even though
      // nothing new was allocated.
      if (allocationCountTrue == lines.Count)
      {
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Indicates whether any line of this batch can be allocated.
    /// </summary>
    /// <returns>
    /// A value indicating whether any line of this batch can be allocated.
    /// </returns>
    internal bool HasPriorityLine()
    {
      foreach (var item in lines)
      {
        // Stops at the first line that can allocate, so an empty batch returns false.
        if (item.CanAllocate())
          return true;
      }

      return false;
    }

    /// <summary>
    /// Clears this object for reuse.
    /// </summary>
    internal void Release()
    {
      this.source = null;
      this.target = null;
      this.runSpace = null;

      // Returns every line to the line pool before clearing the lists, so the same line is never
      // held by two batches.
      foreach (var item in lines)
      {
        this.host.GetLinePool().Return(item);
      }

      this.lines.Clear();
      this.sortedLines.Clear();
      this.sortedLinesFilled = false;
    }

    /// <summary>
    /// Gets the line comparer.
    /// </summary>
    private static System.Collections.Generic.Comparer<AllocationLine> GetLineComparer()
    {
      return LineComparer;
    }

    private static int CompareLines(AllocationLine x, AllocationLine y)
    {
      // The arguments are swapped so lines that can allocate (true) sort before those that cannot
      // (false).
      int result = y.CanAllocate().CompareTo(x.CanAllocate());
      if (result == 0)
      {
        // Falls back to insertion order because List.Sort is not stable.
        return x.GetIndex().CompareTo(y.GetIndex());
      }
      return result;
    }

    /// <summary>
    /// Created once and shared because the comparison uses no instance state.
    /// </summary>
    private static readonly System.Collections.Generic.Comparer<AllocationLine> LineComparer = System.Collections.Generic.Comparer<AllocationLine>.Create(CompareLines);
  }
}
