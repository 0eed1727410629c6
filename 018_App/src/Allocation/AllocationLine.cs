using System;
using System.Collections.Generic;
using System.Linq;
using Logs;

namespace Allocation
{
  /// <summary>
  /// Represents the run-time state of a line of an allocation batch.
  /// </summary>
  internal sealed class AllocationLine
  {
    private readonly global::AddInRegistry.SimulationRun host;
    private readonly Dictionary<string, AllocationGroup> groupsByName;
    private readonly List<AllocationGroup> groups;
    private readonly List<AllocationGroup> allocatedGroups;
    private QuantityRangeRequirement request;
    private AllocationBatch parent;
    private int index;
    private int satisfiedCount;

    /// <summary>
    /// Creates a new instance of the <see cref="AllocationLine"/> class.
    /// </summary>
    /// <param name="runner">The allocation host.</param>
    public AllocationLine(global::AddInRegistry.SimulationRun runner)
    {
      host = runner;
      groupsByName = new Dictionary<string, AllocationGroup>();
      groups = new List<AllocationGroup>();
      allocatedGroups = new List<AllocationGroup>();
    }

    /// <summary>
    /// Binds this object to its batch and requirement.
    /// </summary>
    /// <param name="parent">The parent batch.</param>
    /// <param name="material">The requirement of the line.</param>
    internal void Bind(AllocationBatch parent, QuantityRangeRequirement material)
    {
      this.parent = parent;

      this.SetRequest(material);
    }

    /// <summary>
    /// Gets the source token.
    /// </summary>
    public App.Tokens.TokenRunSpace GetSource()
    {
      return this.parent.GetSource();
    }

    /// <summary>
    /// Gets the target object.
    /// </summary>
    public App.Facility.ObjectRunSpace GetTarget()
    {
      return this.parent.GetTarget();
    }

    /// <summary>
    /// Gets the run-space instance that identifies the active bill of materials group.
    /// </summary>
    public App.Inventory.BillOfMaterialsGroupRunSpace RunSpace
    {
      get { return this.parent.RunSpace; }
    }

    /// <summary>
    /// Gets the material schedule of the requirement.
    /// </summary>
    public App.Inventory.BillOfMaterialsRunSpace GetSchedule()
    {
      return this.GetRequest().Component;
    }

    /// <summary>
    /// Gets the request key.
    /// </summary>
    public string GetKey()
    {
      return this.parent.GetKey();
    }

    /// <summary>
    /// Gets the requirement of the line.
    /// </summary>
    public QuantityRangeRequirement GetRequest()
    {
      return this.request;
    }

    /// <summary>
    /// Sets the requirement of the line.
    /// </summary>
    private void SetRequest(QuantityRangeRequirement value)
    {
      this.request = value;
    }

    /// <summary>
    /// Adds a component to the group collection.
    /// </summary>
    /// <param name="allocation">
    /// The material requirement.
    /// </param>
    internal void AddPiece(IMaterialRequirement allocation)
    {
      AllocationGroup materialElement;

      // A component with no name always gets a group of its own; components with the same name
      // share one group.
      if (string.IsNullOrEmpty(allocation.MaterialName) || !this.groupsByName.TryGetValue(allocation.MaterialName, out materialElement))
      {
        materialElement = this.host.GetGroupPool().Acquire(this, allocation.MaterialName);
        this.groups.Add(materialElement);
        // A new group starts out counted as satisfied, and the count is reduced below if adding
        // the component leaves it incomplete.
        this.satisfiedCount++;
        if (!string.IsNullOrEmpty(allocation.MaterialName))
        {
          this.groupsByName.Add(allocation.MaterialName, materialElement);
        }
      }
      // The state is read before and after adding so satisfiedCount changes only when a group goes
      // from complete to incomplete.
      bool isComplete = materialElement.IsComplete();
      materialElement.AddAllocation(allocation);
      if (isComplete && !materialElement.IsComplete())
      {
        this.satisfiedCount--;
      }
    }

    /// <summary>
    /// Allocates the groups of this line from inventory.
    /// </summary>
    /// <param name="restriction">The restriction type.</param>
    /// <param name="allowPartialAllocation">The allow partial allocation value.</param>
    /// <returns>A value indicating whether this object was allocated.</returns>
    internal bool TryAllocate(Dorvetec.Engine.Materials.Inventory.AllocationRestrictionType restriction, Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType allowPartialAllocation)
    {
      // A line whose groups are all complete is not allocated again.
      if (this.IsSatisfied())
      {
        return true;
      }
      int elementCount = this.groups.Count;
      allocatedGroups.Clear();
      // Without partial allocation, the loop stops at the first failure unless the host enables
      // both full scan and deferred rollback.
      bool fastFail = allowPartialAllocation == Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType.Never && (!this.host.IsFullScanEnabled() || !this.host.IsDeferredRollbackEnabled());
      for (int i = 0; i < elementCount; i++)
      {
        var element = this.groups[i];
        if (element.Allocate(restriction, allowPartialAllocation))
        {
          allocatedGroups.Add(element);
        }
        else if (fastFail)
        {
          break;
        }
      }
      int aln = allocatedGroups.Count;
      // Without partial allocation, a line that is only partly allocated undoes its allocated
      // groups, so no stock stays assigned.
      if (allowPartialAllocation == Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType.Never && aln < elementCount)
      {
        for (int i = 0; i < aln; i++)
        {
          //Roll-back allocations
          allocatedGroups[i].SetCheckResults(null, false);
        }
      }
      if (allowPartialAllocation == Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType.Never)
        return aln == elementCount;
      // With partial allocation, one allocated group is enough for the line to count as allocated.
      return aln > 0;
    }

    /// <summary>
    /// Indicates whether all groups of this line are complete.
    /// </summary>
    /// <returns>A value indicating whether all groups of this line are complete.</returns>
    public bool IsSatisfied()
    {
      // A line with no groups has a count of zero and so counts as satisfied.
      return this.satisfiedCount == this.groups.Count;
    }

    /// <summary>
    /// Indicates whether this object can be allocated to the target object.
    /// </summary>
    /// <returns>
    /// A value indicating whether this object can be allocated to the target object.
    /// </returns>
    internal bool CanAllocate()
    {
      return this.GetSchedule().HasUsage(this.GetTarget(), RunSpace, this.GetKey());
    }

    /// <summary>
    /// Applies the given flags to the groups that are not complete.
    /// </summary>
    /// <param name="relaxed">The first flag.</param>
    /// <param name="releaseAll">The second flag.</param>
    internal void ApplyFlags(System.Nullable<bool> relaxed = null, System.Nullable<bool> releaseAll = null)
    {
      foreach (var element in this.groups)
      {
        // Complete groups are skipped, so their stock results are never changed by this call.
        if (!element.IsComplete())
        {
          element.SetCheckResults(relaxed, releaseAll);
        }
      }
    }

    /// <summary>
    /// Gets the index of this line in its batch.
    /// </summary>
    public int GetIndex()
    {
      return this.index;
    }

    /// <summary>
    /// Sets the index of this line in its batch.
    /// </summary>
    public void SetIndex(int priority)
    {
      this.index = priority;
    }

    /// <summary>
    /// Clears this object for reuse.
    /// </summary>
    internal void Reset()
    {
      this.parent = null;
      this.SetRequest(null);
      this.groupsByName.Clear();
      foreach (var item in this.groups)
      {
        // Groups go back to the group pool before the list is cleared; otherwise they would not be
        // reused.
        this.host.GetGroupPool().Return(item);
      }

      this.groups.Clear();
      this.allocatedGroups.Clear();
      // Resetting to zero keeps IsSatisfied consistent with the empty group list.
      this.satisfiedCount = 0;
    }

    /// <summary>
    /// Increments the count of complete groups.
    /// </summary>
    internal void CountSatisfied()
    {
      // Called from outside the line when a group becomes complete; this keeps satisfiedCount
      // equal to the number of complete groups.
      this.satisfiedCount++;
    }
  }
}
