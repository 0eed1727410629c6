/*
 * Recycles LinkDirectionTracer objects through a last-in, first-out stack threaded through each
 * tracer's next-pooled link. Acquire pops the top tracer, or builds a new one when the stack is
 * empty, and initializes it; Return clears a tracer before pushing it.
 */
namespace App.Collections
{
    using System.Runtime.CompilerServices;
    using AddInRegistry;
    using App.FunctionBases;

    internal class LinkDirectionTracerPool
    {
        private readonly SimulationRun run;
        private LinkDirectionTracer pooled;

        internal LinkDirectionTracerPool(SimulationRun network)
        {
            this.run = network;
        }

        internal LinkDirectionTracer Acquire(LinkTransfer lNode)
        {
            LinkDirectionTracer ret;

            if (this.pooled == null)
            {
                ret = new LinkDirectionTracer(this.run);
            }
            else
            {
                ret = this.pooled;
                this.pooled = ret.GetNextPooled();
                // Detached so that a tracer in use holds no link into the stack.
                ret.SetNextPooled(null);
            }

            ret.Initialize(lNode);
            return ret;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void Return(LinkDirectionTracer nnet)
        {
            nnet.Clear();
            nnet.SetNextPooled(this.pooled);
            this.pooled = nnet;
        }

        // A completed transfer takes a tracer, and a tracer that has released its links and left
        // its entity hands itself back, under these names.
        internal LinkDirectionTracer A(LinkTransfer lNode) => this.Acquire(lNode);

        internal void A(LinkDirectionTracer nnet) => this.Return(nnet);
    }
}
