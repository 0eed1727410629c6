/*
 * Holds a command id for a handler class and supplies null defaults for its descriptions and its
 * update, execute and value-harvesting handlers, which subclasses override as needed.
 */
using Commands;
using Dorvetec.Subdermal;
using System;

namespace App.Support2
{
    internal abstract class CommandBase : IDisposable
    {
        private readonly DorvetecCommand command;

        protected CommandBase(DorvetecCommand command)
        {
            this.command = command;
        }

        public DorvetecCommand GetCommand() => command;

        public virtual string ShortDescription => null;

        public virtual string LongDescription => null;

        public virtual CommandItem.UpdateHandler UpdateHandler => null;

        public virtual CommandItem.ExecuteHandler ExecuteHandler => null;

        public virtual CommandItem.ValueHandler HarvestValuesHandler => null;

        /// <summary>
        /// The body is empty, so disposal has no effect in this class.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
