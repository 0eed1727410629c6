/*
 * Defines two execution contexts that evaluate a candidate object against an associated object in
 * a run space: one also holds a queue item of type T, the other holds none. The first constructor
 * of each passes the run space's definition, cast to ObjectInstance, to the base constructor and
 * then records the candidate as the foreign object. Each overrides
 * CreateExecutionContextWithCandidate to build a copy of its own class from a source context and a
 * new candidate, so copied contexts keep their class.
 */
namespace ResourceSeizing
{
    internal class RankedSelection<T> : global::App.Memory.ExecutionContextBase where T : class
    {
        /// <summary>
        /// The field is readonly, so it can be assigned only in a constructor; the first
        /// constructor sets it to the ticket.
        /// </summary>
        public readonly global::App.FunctionBases.QueueItem<T> Store = null;

        /// <summary>
        /// runSpace must be non-null, and the explicit cast throws InvalidCastException when
        /// runSpace.Definition is not an ObjectInstance.
        /// </summary>
        public RankedSelection(global::AutoCompleteProviders.IRunSpaceContext runContext, global::App.Elements.ElementRunSpace runSpace, global::App.Facility.ObjectRunSpace candidate, global::App.Facility.ObjectRunSpace associatedObject, global::App.FunctionBases.QueueItem<T> ticket)
            : base(runContext, associatedObject, (global::App.Model.ObjectInstance)runSpace.Definition, runSpace)
        {
            this.SetForeignObject(candidate);
            Store = ticket;
        }

        public RankedSelection(global::App.Memory.ExecutionContextBase source, global::App.Facility.ObjectRunSpace candidate)
            : base(source, candidate)
        {
        }

        /// <summary>
        /// The queue entry this candidate stands for, under the names the selection's users read it by.
        /// </summary>
        public global::App.FunctionBases.QueueItem<T> Item => Store;

        public global::App.FunctionBases.QueueItem<T> SelectedItem => Store;

        public global::App.FunctionBases.QueueItem<T> dcv => Store;

        protected override global::App.Memory.ExecutionContextBase CreateExecutionContextWithCandidate(global::App.Memory.ExecutionContextBase source, global::App.Facility.ObjectRunSpace candidate)
        {
            return new RankedSelection<T>(source, candidate);
        }
    }

    /// <summary>
    /// Counterpart of RankedSelection with no ticket; copies keep this type through
    /// CreateExecutionContextWithCandidate.
    /// </summary>
    internal class PlainExecutionContext : global::App.Memory.ExecutionContextBase
    {
        /// <summary>
        /// This follows the same steps as RankedSelection's first constructor, without the ticket.
        /// </summary>
        public PlainExecutionContext(global::AutoCompleteProviders.IRunSpaceContext runContext, global::App.Elements.ElementRunSpace runSpace, global::App.Facility.ObjectRunSpace candidate, global::App.Facility.ObjectRunSpace associatedObject)
            : base(runContext, associatedObject, (global::App.Model.ObjectInstance)runSpace.Definition, runSpace)
        {
            this.SetForeignObject(candidate);
        }

        public PlainExecutionContext(global::App.Memory.ExecutionContextBase source, global::App.Facility.ObjectRunSpace candidate)
            : base(source, candidate)
        {
        }

        protected override global::App.Memory.ExecutionContextBase CreateExecutionContextWithCandidate(global::App.Memory.ExecutionContextBase source, global::App.Facility.ObjectRunSpace candidate)
        {
            return new PlainExecutionContext(source, candidate);
        }
    }
}
