namespace App.Elements
{
    using AddInRegistry;
    using AgentStatistics;
    using App.Facility;
    using App.Model;
    using App.Tables;
    using App.Tokens;

    /// <summary>
    /// An exit of a process step: the property instance that links the step to the entry point of
    /// the step that follows it. The entry point lists every exit linked to it.
    /// </summary>
    internal class Connector : PropertyInstance
    {
        public Connector(PropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// The entry point this exit is linked to; null when the exit is open.
        /// </summary>
        public EntryPointPropertyInstance LinkedEntryPoint;

        /// <summary>
        /// The step this exit belongs to (the owner of the step's property row).
        /// </summary>
        public StepBase OwnerStep
        {
            get { return GetRow()?.Owner as StepBase; }
        }

        /// <summary>
        /// Links this exit to the given entry point, unlinking it from the one it led to before.
        /// </summary>
        public void A(EntryPointPropertyInstance target)
        {
            Disconnect();
            LinkedEntryPoint = target;
            if (target != null && !target.ElementItems.Contains(this))
            {
                target.ElementItems.Add(this);
            }
        }

        /// <summary>
        /// Links this exit to the entry point of the given step.
        /// </summary>
        public void A(StepBase step)
        {
            A(step?.InputPort);
        }

        /// <summary>
        /// Unlinks this exit from the entry point it leads to.
        /// </summary>
        public void Disconnect()
        {
            if (LinkedEntryPoint != null)
            {
                LinkedEntryPoint.ElementItems.Remove(this);
                LinkedEntryPoint = null;
            }
        }

        /// <summary>
        /// The entry point this exit leads to; null when the exit is open.
        /// </summary>
        public EntryPointPropertyInstance GetEntryPoint()
        {
            return LinkedEntryPoint;
        }

        public EntryPointPropertyInstance Destination
        {
            get { return LinkedEntryPoint; }
        }

        /// <summary>
        /// True when the exit leads to an entry point, so a token sent through it has a step to go to.
        /// </summary>
        public bool IsConnected()
        {
            return LinkedEntryPoint != null;
        }

        public bool bI() => IsConnected();

        /// <summary>
        /// Hands the token on to the step this exit leads to. A step running inside its flow's step
        /// loop passes false: the loop runs the next step. A token resumed later (from a scheduled
        /// item or a wait) passes true, and the next step runs now.
        /// </summary>
        public void A(TokenRunSpace token, bool resumed)
        {
            ProcessFlow flow = token.GetProcessFlow();
            StepBase step = OwnerStep;
            StepBase next;
            if (step != null && ReferenceEquals(step.PrimaryExit, this))
            {
                next = flow.GetExitStep(step, Dorvetec.ExitLocation.PrimaryExit);
            }
            else if (step != null && ReferenceEquals(step.AlternateExit, this))
            {
                next = flow.GetExitStep(step, Dorvetec.ExitLocation.FirstAlternate);
            }
            else
            {
                next = LinkedEntryPoint?.Source;
            }

            // An open exit ends the token: it goes to the process's end step.
            if (next == null)
            {
                next = flow.AlternateExitStep;
            }

            token.simulationHost = next;
            token.Phase = next.ReferenceCount;
            if (resumed)
            {
                flow.StepToken(token, true);
            }
        }

        /// <summary>Resumes a held token by handing it on through this exit (see A(token, resumed)).</summary>
        public void Resume(TokenRunSpace token, bool resumed) => A(token, resumed);

        /// <summary>
        /// Hands the token on and queues it to run its next step later, after the tokens already
        /// ready; the caller goes on first.
        /// </summary>
        public void A(TokenRunSpace token)
        {
            A(token, false);
            token.GetProcessFlow().QueueTokenStart(token);
        }

        /// <summary>
        /// Holds the token until the given event fires (a traveler's Transferring or Transferred
        /// event), then hands it on through this exit as a resumed token. The trigger fires once.
        /// </summary>
        public void A(TokenRunSpace token, Constraints.ElementEvent waitEvent)
        {
            waitEvent.Subscribe(token, (sender, args) => A(token, true), true);
        }

        /// <summary>
        /// A handler for a scheduled item whose State is a token: when the item fires, the token
        /// leaves through this exit.
        /// </summary>
        public BreakpointHandler bk()
        {
            return item =>
            {
                TokenRunSpace token = (TokenRunSpace)item.State();
                token.RemoveScheduledItem(item);
                A(token, true);
            };
        }

        public BreakpointHandler GetHandler() => bk();

        public void Advance(TokenRunSpace token, bool resumed) => A(token, resumed);

        public void Advance(TokenRunSpace token) => A(token);

        public void Continue(TokenRunSpace token, bool resumed) => A(token, resumed);

        public void Proceed(TokenRunSpace token, bool resumed) => A(token, resumed);

        public void NextStep(TokenRunSpace token, bool resumed) => A(token, resumed);

        public void TransferTokenTo(TokenRunSpace token, bool resumed) => A(token, resumed);

        public void Transfer(TokenRunSpace token, bool resumed) => A(token, resumed);

        public void Transfer(TokenRunSpace token) => A(token);

        public void Exit(TokenRunSpace token) => A(token);

        public void ExecuteStep(TokenRunSpace token, bool resumed) => A(token, resumed);

        public void ReceiveToken(TokenRunSpace token, bool resumed) => A(token, resumed);
    }
}
