/*
 * Completes the members of a task reference with nine top-level choices. PrimaryToken and
 * AssociatedObject resolve to TypedObjectProvider instances, and SeizedResources resolves to a
 * nested list provider. That nested ResourceListProvider offers list members for the seized
 * resources and resolves the three item-returning ones to facility definitions. Both classes are
 * stateless singletons created by their static constructors, and both add nothing when options
 * carry Member10. ExpressionPathProvider returns the outer provider for TaskReference results.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using AddInContexts;
using App.Memory;
using Csv;
using Dorvetec;

namespace AutoCompleteProviders
{
    internal sealed class TaskAutoCompleteProvider : IAutoCompleteSource
    {
        private static TaskAutoCompleteProvider instance;

        static TaskAutoCompleteProvider()
        {
            TaskAutoCompleteProvider.instance = new TaskAutoCompleteProvider();
        }

        private TaskAutoCompleteProvider()
        {
        }

        public static TaskAutoCompleteProvider GetInstance()
        {
            return TaskAutoCompleteProvider.instance;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            if (!options.HasFlag(AutoCompleteOptions.Member10))
            {
                // PrimaryToken and AssociatedObject call a with true and are resolved by
                // GetAutoCompleteObject; the plain members that follow call only A.
                AutoCompleteChoice choice = new AutoCompleteChoice("PrimaryToken", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPj(), null);
                choice.a(true);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("AssociatedObject", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPH(), null);
                choice.a(true);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("SequenceNumber", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPo(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("IDNumber", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPi(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("Name", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPJ(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("ExecutionID", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPI(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("TimeStarted", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPp(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("TimeInProcess", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPP(), null);
                choice.A(true);
                choices.Add(choice);
                // SeizedResources differs from the rest. It uses the Namespace choice type with 7
                // instead of Function with 2, calls a with true, and is the only choice here given
                // A false.
                choice = new AutoCompleteChoice("SeizedResources", AutoCompleteChoiceType.Namespace, 7, ResourceStrings.aPl(), null);
                choice.a(true);
                choice.A(false);
                choices.Add(choice);
            }
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            if (NameComparer.a(text, "PrimaryToken"))
            {
                // TokenDefinition and FacilityModel both have fallback lookups in
                // TypedObjectProvider, so these resolve even when no definition of that exact type
                // is listed.
                return new TypedObjectProvider(typeof(App.Tokens.TokenDefinition));
            }
            if (NameComparer.a(text, "AssociatedObject"))
            {
                return new TypedObjectProvider(typeof(App.Facility.FacilityModel));
            }
            if (NameComparer.a(text, "SeizedResources"))
            {
                // Returns the shared nested instance rather than a new object, unlike the two
                // typed cases.
                return TaskAutoCompleteProvider.ResourceListProvider.GetInstance();
            }
            return null;
        }

        /// <summary>
        /// Being private and nested, it is reached only through the SeizedResources branch of the
        /// outer GetAutoCompleteObject.
        /// </summary>
        private sealed class ResourceListProvider : IAutoCompleteSource
        {
            private static ResourceListProvider instance;

            static ResourceListProvider()
            {
                ResourceListProvider.instance = new ResourceListProvider();
            }

            private ResourceListProvider()
            {
            }

            public static ResourceListProvider GetInstance()
            {
                return ResourceListProvider.instance;
            }

            /// <summary>
            /// Of the eight list members, only FirstItem, LastItem and ItemAtIndex call a with
            /// true. NumberItems, IndexOfItem, Contains, CapacitySeizedOf and AggregateEfficiency
            /// call only A.
            /// </summary>
            public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
            {
                if (!options.HasFlag(AutoCompleteOptions.Member10))
                {
                    AutoCompleteChoice choice = new AutoCompleteChoice("NumberItems", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPO(), null);
                    choice.A(true);
                    choices.Add(choice);
                    choice = new AutoCompleteChoice("FirstItem", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPM(), null);
                    choice.a(true);
                    choice.A(true);
                    choices.Add(choice);
                    choice = new AutoCompleteChoice("LastItem", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPn(), null);
                    choice.a(true);
                    choice.A(true);
                    choices.Add(choice);
                    // Function choices show their argument names in the text, for example
                    // "IndexOfItem( resource )".
                    choice = new AutoCompleteChoice("IndexOfItem( resource )", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPm(), null);
                    choice.A(true);
                    choices.Add(choice);
                    choice = new AutoCompleteChoice("ItemAtIndex( index )", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPN(), null);
                    choice.a(true);
                    choice.A(true);
                    choices.Add(choice);
                    choice = new AutoCompleteChoice("Contains( resource )", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPL(), null);
                    choice.A(true);
                    choices.Add(choice);
                    choice = new AutoCompleteChoice("CapacitySeizedOf( resource )", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPk(), null);
                    choice.A(true);
                    choices.Add(choice);
                    choice = new AutoCompleteChoice("AggregateEfficiency( type )", AutoCompleteChoiceType.Function, 2, ResourceStrings.aPK(), null);
                    choice.A(true);
                    choices.Add(choice);
                }
            }

            public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
            {
                // Matches the bare name "ItemAtIndex", not the displayed "ItemAtIndex( index )".
                // ExpressionPathProvider strips text at the first parenthesis before matching
                // functions, but this method compares the text it is given as is.
                if (NameComparer.a(text, "FirstItem") || NameComparer.a(text, "LastItem") || NameComparer.a(text, "ItemAtIndex"))
                {
                    // All three item members resolve to FacilityModel, so completion continues
                    // with facility members.
                    return new TypedObjectProvider(typeof(App.Facility.FacilityModel));
                }
                return null;
            }
        }
    }
}
