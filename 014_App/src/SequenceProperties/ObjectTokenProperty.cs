/*
 * Holds a property's text in eeP and, in CompileValue, resolves it to an
 * AgentStatistics.ModelContext kept in definition. The RunSpaceDefinition route is tried first and
 * TokenLocator is the fallback. StringValue and GetDefinition read the result of the last compile.
 * The grid edits the raw text through GetText and SetText, which leave definition untouched until
 * the next compile.
 */
namespace SequenceProperties
{
    internal class ObjectTokenProperty : Bindings2.ErrorDetail, GridDataImport.IGridItemSource
    {
        private AgentStatistics.ModelContext definition;

        public ObjectTokenProperty(PropertyOwner y, Bindings2.ProcessItem z) : base(y, z)
        {
        }

        public override PropertyGrid.PropertyGridItem GetGridItemProperties(Bindings2.PropertyTarget y)
        {
            return new PropertyGrid.PropertyGridItem(BU().Name, BU().GetCategory(y), eeP, b(y), Dorvetec.PropertyGridFeel.list,
                BU().GetDisplayName(y), BU().GetDescription(y, false),
                new Bindings2.ValueAccessor<string>(this, GetText, SetText));
        }

        public override string StringValue
        {
            get
            {
                // Once a definition is resolved its Name is shown instead of the stored text.
                if (definition != null)
                    return definition.Name;

                return eeP;
            }
            set
            {
                eeP = value;
            }
        }

        public override string CompileValue()
        {
            // Cleared first so that a failed compile leaves no definition from an earlier one for
            // GetDefinition or StringValue.
            definition = null;
            var value = o(eeL);
            if (n(null))
                return BU().RequiredValue ? ModelDefinitions.ErrorMessages.MC() : null;
            if (Interop.ExtensionMatcher.A(value, Shapes.RunSpaceDefinition.dSB))
                definition = Shapes.RunSpaceDefinition.a(eel);
            // The TokenLocator lookup runs only when the RunSpaceDefinition route did not set a
            // definition.
            if (definition == null)
            {
                var modelEntity = TokenLocator.Cx().A(value);
                if (modelEntity != null)
                    definition = modelEntity;
            }
            // A non-null return is an error message; null means the text resolved.
            return definition == null ? ModelDefinitions.ErrorMessages.nx() : null;
        }

        public AgentStatistics.ModelContext GetDefinition()
        {
            return definition;
        }

        public override void UpdateForParentObjectTokenDefinitionChange(Shapes.RunSpaceDefinition y, GridDataImport.SelectionScope z)
        {
            // Reference comparison: only a change to the definition this property holds is handled
            // here, and scope values other than the two cases do nothing.
            if (definition == y)
            {
                switch (z)
                {
                    case GridDataImport.SelectionScope.BRQ:
                        {
                            I(null);
                            break;
                        }
                    case GridDataImport.SelectionScope.SingleSelection:
                        {
                            A(default(Bindings2.ErrorDetail.PropertyChangeFlag?), (object)null);
                            break;
                        }
                }
            }
            else
            {
                base.UpdateForParentObjectTokenDefinitionChange(y, z);
            }
        }

        private string GetText()
        {
            return eeP;
        }

        private void SetText(string y)
        {
            eeP = y;
        }
    }
}
