/*
 * Returns a validation error string, or null when valid: the Messages.A check runs first, and only
 * if it passes are the other items of the set scanned for an equal value.
 */
using System.Linq;
using Bindings2;
using Packaging;
using ModelDefinitions;

namespace App.Validation
{
    class ValueCompiler : ErrorDetail
    {
        public ValueCompiler(ContainerBase y, ProcessItem z) : base(y, z) { }

        public override string CompileValue()
        {
            bB();
            this.o(eeL);
            string y = null;
            if (Messages.A(eeL, ref y))
            {
                // Now check the local constraint
                ItemSet z = Bu().CUK;
                // Items reference-equal to Bu() are skipped so the item cannot match itself; a
                // null set skips the duplicate check.
                if (z != null && z.eeT.Cast<ProcessItem>().Where(this.IsOtherItem).Any(this.HasSameValue))
                    return string.Format(ErrorMessages.kN(), eeP);
                else return null;
            }
            else return y;
        }

        private bool IsOtherItem(ProcessItem y)
        {
            return !object.ReferenceEquals(y, Bu());
        }

        private bool HasSameValue(ProcessItem y)
        {
            return y[BU().CTl].eeP == eeP;
        }
    }
}
