namespace ResourceSeizing
{
    internal class StoredExecutionContext<T> : global::App.Memory.ExecutionContextBase where T : class
    {
        /// <summary>
        /// Set only by the ticket-taking constructor and readonly afterwards; copies made per
        /// candidate leave it null.
        /// </summary>
        public readonly ResumeTicket<T> Store = null;

        public StoredExecutionContext(ReplicationResolution.IObjectRunContext runContext, global::App.Elements.ElementRunSpace runSpace, global::App.Facility.ObjectRunSpace candidate, global::App.Facility.ObjectRunSpace associatedObject, ResumeTicket<T> ticket)
            : base(runContext, associatedObject, runSpace.csT, runSpace)
        {
            // Runs before Store is assigned, so Store is still null during this call.
            this.A(candidate);
            Store = ticket;
        }

        public StoredExecutionContext(global::App.Memory.ExecutionContextBase source, global::App.Facility.ObjectRunSpace candidate)
            : base(source, candidate)
        {
        }

        /// <summary>
        /// Returning this type keeps per-candidate copies as stored contexts, though without the
        /// source's ticket.
        /// </summary>
        protected override global::App.Memory.ExecutionContextBase CreateExecutionContextWithCandidate(global::App.Memory.ExecutionContextBase source, global::App.Facility.ObjectRunSpace candidate)
        {
            return new StoredExecutionContext<T>(source, candidate);
        }
    }

    /// <summary>
    /// Counterpart of StoredExecutionContext with no ticket; copies keep this type through
    /// CreateExecutionContextWithCandidate.
    /// </summary>
    internal class PlainExecutionContext : global::App.Memory.ExecutionContextBase
    {
        public PlainExecutionContext(ReplicationResolution.IObjectRunContext runContext, global::App.Elements.ElementRunSpace runSpace, global::App.Facility.ObjectRunSpace candidate, global::App.Facility.ObjectRunSpace associatedObject)
            : base(runContext, associatedObject, runSpace.csT, runSpace)
        {
            this.A(candidate);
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
