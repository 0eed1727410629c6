/*
 * Shared state for one process build: a stack of expression scopes and two label tables.
 * BuildSteps pushes the current scope around each step creation so nested branch builders can read
 * it with PeekStep, and pairs each push with a pop. Jumps are recorded as pending connectors per
 * label and merge targets as input ports per label. ResolveMerges later passes each pending
 * connector's A the matching target.
 */
using App.Facility;
using System;
using System.Collections.Generic;
using App.Elements;

namespace Engine
{
    internal class ProcessContext
    {
        private ProcessElement process;
        private Stack<ExpressionScopeRef> scopes = new Stack<ExpressionScopeRef>();
        private Dictionary<string, EntryPointPropertyInstance> mergeTargets = new Dictionary<string, EntryPointPropertyInstance>();
        private Dictionary<string, List<Connector>> pendingMerges = new Dictionary<string, List<Connector>>();

        public ProcessContext(ProcessElement procInstance)
        {
            process = procInstance;
        }

        public ProcessElement GetModelContext() => process;

        public void PushStep(ExpressionScopeRef eu) => scopes.Push(eu);

        public void PopStep() => scopes.Pop();

        public ExpressionScopeRef PeekStep() {

            // An empty stack throws, so a scope must be pushed before any top-level build starts.
            if (scopes.Count == 0)
                throw new Exception();

            return scopes.Peek();
        }

        public void AddMergeTarget(string label, EntryPointPropertyInstance mergeOrJumpTo)
        {
            // Each label may name only one target; a second registration throws even for the same
            // port.
            if (mergeTargets.ContainsKey(label))
                throw new Exception("Detected a duplicate merge label");
            mergeTargets[label] = mergeOrJumpTo;
        }

        public void AddPendingMerge(string label, Connector linkFrom)
        {
            // Several jumps may share a label; their connectors collect in one list.
            if (!pendingMerges.TryGetValue(label, out var linkList))
            {
                linkList = new List<Connector>();
                pendingMerges[label] = linkList;
            }

            linkList.Add(linkFrom);
        }

        public void ResolveMerges()
        {
            // Keys are copied first because entries are removed inside the loop; an empty table
            // does nothing, and only targets registered before the call are found.
            string[] keys = new string[pendingMerges.Keys.Count];
            pendingMerges.Keys.CopyTo(keys, 0);
            int i = 0;
            while (pendingMerges.Count > 0)
            {
                string label = keys[i];
                var toLinkList = pendingMerges[label];
                pendingMerges.Remove(label);

                // The pending entry is already removed when a missing target throws with the
                // label's name.
                if (!mergeTargets.TryGetValue(label, out var toLink))
                    throw new Exception(string.Format("Could not find merge label: {0}", label));

                toLinkList.ForEach(l => l.A(toLink));
                ++i;
            }
        }
    }
}
