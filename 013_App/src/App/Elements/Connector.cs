namespace App.Elements
{
    using App.Model;
    using App.Tables;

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
        public EntryPointPropertyInstance FXK;

        /// <summary>
        /// The step this exit belongs to (the owner of the step's property row).
        /// </summary>
        public StepBase FXN
        {
            get { return GetRow()?.Owner as StepBase; }
        }

        /// <summary>
        /// Links this exit to the given entry point, unlinking it from the one it led to before.
        /// </summary>
        public void A(EntryPointPropertyInstance target)
        {
            bh();
            FXK = target;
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
        public void bh()
        {
            if (FXK != null)
            {
                FXK.ElementItems.Remove(this);
                FXK = null;
            }
        }
    }
}
