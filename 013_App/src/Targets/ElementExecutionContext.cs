/*
 * Execution context for an element run space, built from the run space with its parent object run
 * space and definition, or copied from another context with a candidate run space; the override
 * keeps copies of this type.
 */
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;

namespace Targets
{
    internal class ElementExecutionContext : ExecutionContextBase
    {
        public ElementExecutionContext(ElementRunSpace runSpace) : base(runSpace, runSpace.ParentObjectRunSpace2, (ObjectInstance)runSpace.Definition, runSpace)
        {
        }

        public ElementExecutionContext(ExecutionContextBase source, ObjectRunSpace candidate) : base(source, candidate)
        {
        }

        protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase source, ObjectRunSpace candidate)
        {
            return new ElementExecutionContext(source, candidate);
        }
    }
}
