/*
 * Lazily builds and drives the element object for a user element during a simulation run, layered
 * over the base run space's lifecycle. EnsureElement creates the element on first need, passing an
 * adapter over this run space; GetElement and Initialize go through it, while Clear only shuts
 * down an element already created. The rethrowErrors flag, taken from whether the definition is
 * built in, decides whether failures propagate or are wrapped or reported.
 */
using System;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Memory;
using GalteZa;
using GalteZa.Extensions;

namespace App.Tokens
{
    internal class UserRunSpace : ElementRunSpace
    {
        private IElement element;

        private bool rethrowErrors;

        public UserRunSpace(ObjectRunSpace parent, SimulationRun run, UserElement userElement) : base(parent, run, userElement)
        {
        }

        /// <summary>
        /// If the definition has no element definition, element stays null and creation is
        /// attempted again on every later call.
        /// </summary>
        private void EnsureElement()
        {
            if (this.element == null)
            {
                UserElement userElement = (UserElement)this.Definition;
                UserElementDefinition definition = (UserElementDefinition)userElement.definition;
                // Set before creation is attempted, so the flag is already in place for the
                // exception filters below.
                this.rethrowErrors = definition.IsBuiltIn();
                ElementDataAdapter adapter = new ElementDataAdapter(this);
                try
                {
                    bool flag = definition.GetElementDefinition() != null;
                    if (flag)
                    {
                        this.element = definition.GetElementDefinition().CreateElement(adapter);
                    }
                }
                catch (OperationCanceledException) when (((ExecutionContextBase)adapter.ExecutionContext).IsInformationFlagged())
                {
                    // A cancellation whose adapter context is information-flagged propagates
                    // unchanged instead of being wrapped.
                    throw;
                }
                catch (Exception ex) when (!(ex is DorvetecRuntimeException) && !this.rethrowErrors)
                {
                    // Wrapping happens only for errors that are neither DorvetecRuntimeException
                    // nor raised while rethrowErrors is set; those propagate as thrown.
                    string msg = string.Format(
                        "Exception creating add-in element '{0}'. You may want to contact the author of the add-in with this error.\nSee the DorvetecActions.log file for the content of this message.\n\nException Message: {1}\n\nStack Trace:\n{2}",
                        userElement.Name,
                        ex.Message,
                        ex.StackTrace);

                    throw new DorvetecRuntimeException(msg);
                }
            }
        }

        public IElement GetElement()
        {
            this.EnsureElement();
            return this.element;
        }

        public bool GetRethrowErrors()
        {
            return this.rethrowErrors;
        }

        public override void Initialize(bool initializeElement, bool reset)
        {
            this.EnsureElement();
            base.Initialize(initializeElement, reset);
            // The element's own Initialize runs only when requested and an element exists, after
            // the base run space is initialized.
            bool flag = initializeElement && this.element != null;
            if (flag)
            {
                try
                {
                    this.element.Initialize();
                }
                catch (Exception ex)
                {
                    bool rethrow = this.rethrowErrors;
                    if (rethrow)
                    {
                        throw;
                    }

                    // When errors are not rethrown, the failure is reported against this run space
                    // and initialization carries on.
                    ErrorReporter.Report(this, string.Format(ResourceStrings.Nn(), this.HierarchicalName, ex.Message));
                }
            }
        }

        public override void Clear(ResultKind kind)
        {
            bool flag = this.element != null;
            if (flag)
            {
                try
                {
                    // Shutdown runs before base.Clear, and Clear never creates the element, so one
                    // never created is not shut down.
                    this.element.Shutdown();
                }
                catch (Exception ex)
                {
                    bool rethrow = this.rethrowErrors;
                    if (rethrow)
                    {
                        throw;
                    }

                    ErrorReporter.Report(this, string.Format(ResourceStrings.NO(), this.HierarchicalName, ex.Message));
                }
            }

            base.Clear(kind);
        }
    }
}
