/*
 * Builds and dispatches runtime error text. Each Report overload funnels into the five-argument
 * one. That overload hands the error to the context's runtimeErrorHandler when a context is given,
 * and throws a GalteZa.DorvetecRuntimeException when it is not. TryBuildMessage runs BuildMessage
 * under an UpdateLock. BuildMessage assembles a heading chosen by the kind of context, a property
 * line, the message with its instruction markers resolved, the related run spaces and a trace
 * section.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using App.Containers;
using App.Elements;
using App.Model;
using App.ResourceLocations;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Engine;

namespace App.Bindings
{
    internal static class ErrorReporter
    {
        /// <summary>
        /// Without a context this overload always throws.
        /// </summary>
        public static void Report(string message)
        {
            Report((IRunSpaceContext)null, (ObjectInstance)null, (PropertyInstance)null, message, (ElementRunSpace)null);
        }

        public static void Report(IRunSpaceContext runSpaceContext, string message)
        {
            Report(runSpaceContext, (ObjectInstance)null, (PropertyInstance)null, message, (ElementRunSpace)null);
        }

        public static void Report(IRunSpaceContext runSpaceContext, PropertyInstance propertyInstance, string message)
        {
            Report(runSpaceContext, (ObjectInstance)null, propertyInstance, message, (ElementRunSpace)null);
        }

        public static void Report(IRunSpaceContext runSpaceContext, ObjectInstance propertyBagInstance, PropertyInstance propertyInstance, string message, ElementRunSpace foreignElementRunSpace)
        {
            // A non-null context is cast to ITraceSink, which throws if it is not one, and the
            // message goes to the handler unformatted.
            if ((runSpaceContext != null))
            {
                ((ITraceSink)runSpaceContext).runtimeErrorHandler(runSpaceContext, propertyBagInstance, propertyInstance, message, foreignElementRunSpace);
                return;
            }

            throw new GalteZa.DorvetecRuntimeException(message);
        }

        private static string BuildMessage(double time, IRunSpaceContext context, ObjectInstance propertyBagInstance, PropertyInstance propertyInstance, string message, ElementRunSpace foreignElementRunSpace, bool includeInstructionDetails)
        {
            string text = string.Empty;
            string traceText = "";
            // At most one heading block is written, by the first matching case: a token with a
            // simulation host, then an element run space, then a bare property bag; if none
            // matches, no heading is written.
            if (((context as TokenRunSpace) is { } token && token.simulationHost is not null))
            {
                if ((token.ParentLink is not null))
                {
                    // A TravelingEntity parent gets the entity wording, and any other parent gets
                    // the object wording.
                    text += (token.ParentLink is TravelingEntity ? string.Format(ResourceStrings.ErrorEntityLine(), token.ParentLink.HierarchicalName) : string.Format(ResourceStrings.ErrorObjectLine(), token.ParentLink.HierarchicalName)) + "\n\n";
                }

                text += string.Format(ResourceStrings.ErrorTokenTimeHeading(), token.GetRunSpaceContext().ConvertToDisplayUnit(time, UnitType.Time), token.GetRunSpaceContext().GetDisplayUnitName(UnitType.Time)) + "\n\n";
                text += string.Format(ResourceStrings.ErrorObjectLine(), token.ParentObjectRunSpace2.HierarchicalName) + "\n";
                text += string.Format(ResourceStrings.ErrorProcessLine(), token.GetProcess().Name) + "\n";
                text += string.Format(ResourceStrings.ErrorTokenLine(), token.Name) + "\n";
                text += string.Format(ResourceStrings.ErrorTraceNameLine(), token.simulationHost.TraceName) + "\n";
                // Only this branch fills traceText, so the trace section at the end can appear
                // only for tokens.
                traceText = Table2.GetTraceText(token, token?.ParentTokenRunSpace, token?.GetRunSpaceContext());
            }
            else if (((context as ElementRunSpace) is { } element))
            {
                text += string.Format(ResourceStrings.ErrorTimeHeading(), element.GetRunSpaceContext().ConvertToDisplayUnit(time, UnitType.Time), element.GetRunSpaceContext().GetDisplayUnitName(UnitType.Time)) + "\n\n";
                text += string.Format(ResourceStrings.ErrorElementLine(), element.HierarchicalName) + "\n";
            }
            else if ((propertyBagInstance is not null))
            {
                // No run-space context exists here, so the time is shown unconverted and labelled
                // with the name of GalteZa.TimeUnit.Hours.
                text += string.Format(ResourceStrings.ErrorTimeHeading(), time, Enum.GetName(typeof(GalteZa.TimeUnit), GalteZa.TimeUnit.Hours)) + "\n\n";
                text += string.Format(ResourceStrings.ErrorInstanceLine(), propertyBagInstance.InstanceName) + "\n";
            }

            var showPropertyValue = true;
            if ((message.Contains("__INSTRUCTION_FAILURE_INDICATOR__")))
            {
                if (includeInstructionDetails)
                {
                    // With details on, only the markers are stripped, so
                    // "A__INSTRUCTION_FAILURE_INDICATOR__x__INSTRUCTION_FAILURE_INDICATOR__B"
                    // becomes "AxB".
                    message = message.Replace("__INSTRUCTION_FAILURE_INDICATOR__", "");
                }
                else
                {
                    // With details off, the lazy pattern removes each marker pair and everything
                    // between them, so the same example becomes "AB". A match running longer than
                    // two seconds raises RegexMatchTimeoutException.
                    message = Regex.Replace(message, @"__INSTRUCTION_FAILURE_INDICATOR__[\s\S]*?__INSTRUCTION_FAILURE_INDICATOR__", "", RegexOptions.None, TimeSpan.FromSeconds(2));
                }

                // When the details are kept, the property line leaves out the expression text;
                // when no marker is present, the expression is always shown.
                showPropertyValue = !includeInstructionDetails;
            }

            if ((propertyInstance is not null))
            {
                if (showPropertyValue)
                {
                    text += string.Format(ResourceStrings.ErrorPropertyValueLine(), propertyInstance.GetDisplayName(), propertyInstance.ExpressionText) + "\n";
                }
                else
                {
                    text += string.Format(ResourceStrings.ErrorPropertyLine(), propertyInstance.GetDisplayName()) + "\n";
                }
            }

            text += "\n" + message;
            // These lines name the run spaces tied to the context. The casts assume the associated
            // and parent objects are ElementRunSpace instances.
            if ((context is not null))
            {
                text += "\n\n";
                if (foreignElementRunSpace is not null)
                {
                    text += string.Format(ResourceStrings.ForeignElementLine(), foreignElementRunSpace.GetHierarchicalDisplayName()) + "\n";
                }

                if ((context.AssociatedObjectRunSpace is not null))
                {
                    text += string.Format(ResourceStrings.AssociatedObjectLine(), ((ElementRunSpace)context.AssociatedObjectRunSpace).GetHierarchicalDisplayName()) + "\n";
                }

                if ((context.ContextElementRunSpace is not null))
                {
                    text += string.Format(ResourceStrings.ContextElementLine(), context.ContextElementRunSpace.GetHierarchicalDisplayName()) + "\n";
                }

                if ((context.ParentObjectRunSpace is not null))
                {
                    text += string.Format(ResourceStrings.ParentObjectLine(), ((ElementRunSpace)context.ParentObjectRunSpace).GetHierarchicalDisplayName()) + "\n";
                }
            }

            // The trace section is added when traceText is non-empty and at least one of
            // propertyInstance and propertyBagInstance is null, or when the text does not already
            // contain traceText. An empty traceText meets neither condition, since every string
            // contains the empty string.
            if (((!string.IsNullOrEmpty(traceText) && (propertyInstance is null || propertyBagInstance is null)) || !text.Contains(traceText)))
            {
                text += "\n\n";
                text += ResourceStrings.TraceHeading() + "\n" + traceText;
            }

            return text;
        }

        /// <summary>
        /// If updateLock is already held, nothing is built and the method returns false with result
        /// null. Otherwise it builds under the lock and returns true with a non-null result.
        /// </summary>
        public static bool TryBuildMessage(UpdateLock updateLock, double time, IRunSpaceContext context, ObjectInstance propertyBagInstance, PropertyInstance propertyInstance, string message, ElementRunSpace foreignElementRunSpace, [NotNullWhen(true)] out string result, bool? includeInstructionDetails = false)
        {
            result = null;
            if (updateLock.IsHeld())
            {
                return false;
            }

            using (UpdateLock.UpdateScope scope = updateLock.Acquire())
            {
                // The using scope releases the lock once the text is built, even if building
                // throws. A null includeInstructionDetails counts as false.
                result = BuildMessage(time, context, propertyBagInstance, propertyInstance, message, foreignElementRunSpace, includeInstructionDetails ?? false);
            }

            return true;
        }
    }
}
