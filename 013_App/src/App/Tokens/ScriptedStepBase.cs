using AddInContexts;
using App.Elements;
using App.Tables;
using GalteZa;
using System;
using Targets;

namespace App.Tokens
{
    /// <summary>
    /// An abstract class that serves as a base-class for all steps that deal with a process. Most
    /// step implementations should only need a sub-class of this class.
    /// </summary>
    abstract class ScriptedStepBase : StepBase
    {
        /// <summary>
        /// Returning ExitType.Wait leaves the token in this step until StepRunner.ProceedOut takes
        /// an exit later.
        /// </summary>
        protected abstract ExitType DoExecute(TokenRunSpace token, StepRunner state);

        protected ScriptedStepBase(Step2 representation, String instanceName)
            : base(representation, instanceName)
        {
        }

        /// <summary> 
        /// Called to execute this step. 
        /// </summary>
        /// <param name="token">The token that executed this step and on whose behalf this step is being executed.</param>
        public override void Execute(TokenRunSpace token)
        {
            ExitType exitType = ExitType.FirstExit;
            StepRunner state = new StepRunner(token, this);

            try
            {
                exitType = DoExecute(token, state);
            }
            catch (OperationCanceledException)
            when (state.IsInformationFlagged() || ((ElementRunSpace)token)?.GetRunSpaceContext().GetSimulation().IsRunning() == false)
            {
                // Cancellation passes through unwrapped only when the state is flagged or the
                // simulation has stopped; otherwise the next handler wraps it like any other
                // failure.
                throw;
            }
            catch (Exception e)
            when (!(e is DorvetecRuntimeException))
            {
                // An DorvetecRuntimeException propagates as it is; anything else is rewrapped with
                // the step name, message and stack trace.
                throw new DorvetecRuntimeException(String.Format("Exception from step '{0}' execution. Message: {1}\n\nStack Trace:\n{2}",
                    InstanceName, e.Message, e.StackTrace));
            }

            // Reached only when DoExecute returned normally.
            ProcessExit(exitType, token, state, ProceedMode.Execute2);
        }
        
        internal void ProcessExit(ExitType exitType, TokenRunSpace token, StepRunner state, ProceedMode flags)
        {
            // Wait leaves the state unexited, so a later ProceedOut can still take an exit.
            if (exitType == ExitType.Wait)
                return;

            if (state.GetModelObject())
                throw new InvalidOperationException("Trying to proceed from a step that was already exited by the executing token.");

            // Set before the scheduled-event check, so a throw below still leaves the state marked
            // exited.
            state.SetExited(true);

            if (state.GetComponentObject())
            {
                throw new DorvetecRuntimeException(string.Format(ResourceStrings.ExecutingTokenHasScheduledEvent(),
                    InstanceName));
            }

            // Wait never gets here; any other value not listed sends the token nowhere.
            switch (exitType)
            {
                case ExitType.FirstExit:
                    PrimaryExit.ReceiveToken(token, false);
                    break;

                case ExitType.AlternateExit:
                    if (AlternateExit == null)
                        throw new DorvetecRuntimeException(string.Format(ResourceStrings.StepHasNoAlternateExit(), InstanceName));
                    AlternateExit.ReceiveToken(token, false);
                    break;
            }

            // Only a delayed proceed releases the token from its owner, after the exit has
            // received it.
            if (flags == ProceedMode.Proceed)
            {
                token.GetProcessFlow().ExecuteSteps(token, 0, true, null);
            }
        }


        internal enum ProceedMode
        {
            Execute2,
            Proceed,
        }
    }
}
