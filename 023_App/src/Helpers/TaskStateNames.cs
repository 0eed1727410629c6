/*
 * Keeps one string per TaskState value, taken from the enum's ToString, and hands those seven
 * strings to an export context, to a load's string table or to a lookup by state. Because they sit
 * in static readonly fields, every caller gets the same string instances for as long as the
 * process runs, which is what lets AddStateNames and Register share them with later reads.
 */
namespace Helpers
{
    using Dorvetec.Engine.TaskSequences;

    internal static class TaskStateNames
    {
        public static string InactiveName
        {
            get { return inactiveName; }
        }

        public static string NotReadyName
        {
            get { return notReadyName; }
        }

        public static string ExecutingName
        {
            get { return executingName; }
        }

        public static string SuspendedName
        {
            get { return suspendedName; }
        }

        public static string ConstrainedName
        {
            get { return constrainedName; }
        }

        public static string FinishedName
        {
            get { return finishedName; }
        }

        public static string CancelledName
        {
            get { return cancelledName; }
        }

        public static string GetStateName(TaskState state)
        {
            // Maps each of the seven named states to its cached string. Any other value of the
            // enum, such as an integer cast to TaskState, gives string.Empty rather than throwing.
            switch (state)
            {
                case TaskState.Inactive:
                    return InactiveName;
                case TaskState.NotReady:
                    return NotReadyName;
                case TaskState.Executing:
                    return ExecutingName;
                case TaskState.Suspended:
                    return SuspendedName;
                case TaskState.Constrained:
                    return ConstrainedName;
                case TaskState.Finished:
                    return FinishedName;
                case TaskState.Cancelled:
                    return CancelledName;
                default:
                    return string.Empty;
            }
        }

        public static void AddStateNames(ExportContext context)
        {
            // Adds the seven names in the same fixed order that Register uses for a load.
            context.AddState(InactiveName);
            context.AddState(NotReadyName);
            context.AddState(ExecutingName);
            context.AddState(SuspendedName);
            context.AddState(ConstrainedName);
            context.AddState(FinishedName);
            context.AddState(CancelledName);
        }

        /// <summary>
        /// Puts the seven state names into a load's string table first, so the state texts read
        /// after them come back as these same instances.
        /// </summary>
        public static void Register(Csv.ConversionContext context)
        {
            context.A(InactiveName);
            context.A(NotReadyName);
            context.A(ExecutingName);
            context.A(SuspendedName);
            context.A(ConstrainedName);
            context.A(FinishedName);
            context.A(CancelledName);
        }

        /// <summary>
        /// Each name is the enum member's own identifier text, such as "Inactive", computed once
        /// when the class is first used.
        /// </summary>
        private static readonly string inactiveName = TaskState.Inactive.ToString();

        private static readonly string notReadyName = TaskState.NotReady.ToString();

        private static readonly string executingName = TaskState.Executing.ToString();

        private static readonly string suspendedName = TaskState.Suspended.ToString();

        private static readonly string constrainedName = TaskState.Constrained.ToString();

        private static readonly string finishedName = TaskState.Finished.ToString();

        private static readonly string cancelledName = TaskState.Cancelled.ToString();
    }
}
