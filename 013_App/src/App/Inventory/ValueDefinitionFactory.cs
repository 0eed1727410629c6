namespace App.Inventory {
    using System.Linq;

    /// <summary>
    /// Builds one property definition per table row from the state that row refers to. Column 0
    /// gives the name, columns 0 and 1 give the description, and column 2 holds the state
    /// reference.
    /// </summary>
    internal class ValueDefinitionFactory : global::App.Properties.DefinitionListSync {
        
        private readonly global::App.Facility.ProcessElement  ownerProcess;
        
        public ValueDefinitionFactory(global::App.Facility.ProcessElement process, global::App.Properties.RepeatGroup repeatGroup, global::AgentStatistics.ModelContext context) : 
                base(process.Name, repeatGroup, context) {
            this.ownerProcess = process;
        }
        
        /// <summary>
        /// The element reference branch must stay in the same order as the one in
        /// NeedsDifferentType, or definitions would be rebuilt on every sync.
        /// </summary>
        protected override global::App.Model.PropertyDefinition CreateDefinition(global::App.Model.TableRow row) {
            global::App.Model.PropertyDefinition definition = default;
            global::App.Model.StateVariable2 state = ((global::App.Facility.StateReference)(row[2])).GetStateVariable();
            if ((state != null)) {
                global::App.Elements.ElementReferenceProperty2 elementReference = (state as global::App.Elements.ElementReferenceProperty2);
                if ((elementReference != null)) {
                    // A missing definition, or the exact base type, becomes an untyped expression
                    // with an empty default.
                    if (((elementReference.Definition() == null) 
                                || (elementReference.Definition().GetType() == typeof(global::App.Elements.ElementDefinitionBase)))) {
                        definition = new global::App.Storage.ExpressionPropertyDefinition(row[0].HXJ) {
                            DefaultString = ""};
                    }
                    else if ((elementReference.Definition() is global::App.Containers.NodeObject)) {
                        definition = new global::App.Facility.ContainerElement(row[0].HXJ);
                    }
                    else if ((elementReference.Definition() is global::App.Transporters.TransporterDefinition)) {
                        definition = new global::App.Tokens.TransporterPropertyDefinition(row[0].HXJ);
                    }
                    else if ((elementReference.Definition() is global::App.Links.LinkElement)) {
                        definition = new global::App.Facility.LinkPropertyDefinition(row[0].HXJ);
                    }
                    else if ((elementReference.Definition() is global::App.Containers.EntityDefinition)) {
                        definition = new global::App.Storage.ObjectInstanceReferenceProperty(row[0].HXJ);
                    }
                    else if ((elementReference.Definition() is global::AgentModel.AgentDefinition)) {
                        definition = new global::App.Storage.ObjectInstanceReferenceProperty(row[0].HXJ);
                    }
                    else if ((elementReference.Definition() is global::App.Facility.FacilityModel)) {
                        definition = new global::App.Properties.ObjectReferenceProperty(row[0].HXJ);
                    }
                    else {
                        // For any other definition kind, use the first registered definition with
                        // the same concrete type. If none is found, the definition stays null and
                        // falls through to the numeric expression below.
                        ElementTypeFilter filter = new ElementTypeFilter();
                        filter.targetElement = elementReference.Definition();
                        global::App.Elements.ElementDefinitionBase kvpModelType = global::System.Linq.Enumerable.FirstOrDefault(global::System.Linq.Enumerable.Where(global::App.Elements.ElementDefinitionBase.GetAllDefinitions(HXo), filter.MatchesElementType)) ;
                        if ((kvpModelType != null)) {
                            definition = new global::App.Elements.ElementReferenceProperty(row[0].HXJ, kvpModelType.ElementType);
                        }
                    }
                }
            }
            // This is the fallback for a missing state, non-reference states, and unmatched
            // reference kinds. String states default to a quoted empty string and all others
            // default to "0.0".
            if ((definition == null)) {
                global::App.Storage.ExpressionPropertyDefinition expressionDefinition = new global::App.Storage.ExpressionPropertyDefinition(row[0].HXJ);
                expressionDefinition.SetUnitType(global::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.PropertyReferenced);
                expressionDefinition.DefaultString = ((state != null) 
                            && (state is global::App.Tables.StringStateDefinition)) ? "\"\"" : "0.0";
                definition = expressionDefinition;
            }
            // Runs after the type is chosen, so every branch gets the same display name and
            // description.
            this.ApplyDisplayText(definition, row);
            return definition;
        }
        
        private void ApplyDisplayText(global::App.Model.PropertyDefinition definition, global::App.Model.TableRow row) {
            definition.DisplayName = global::App.ResourceLocations.CsvEscaping.A(definition.Name);
            definition.Description = string.Format(global::AddInContexts.ResourceStrings.abl(), row[0].HXJ, row[1].HXJ);
        }
        
        /// <summary>
        /// Keeps the existing definition type and refreshes only the name, texts and default. When
        /// the state is null, the old default stays as it is.
        /// </summary>
        protected override void UpdateDefinition(global::App.Model.PropertyDefinition definition, global::App.Model.TableRow row) {
            definition.Name = row[0].HXJ;
            this.ApplyDisplayText(definition, row);
            global::App.Model.StateVariable2 state = ((global::App.Facility.StateReference)(row[2])).GetStateVariable();
            if ((state != null)) {
                // These defaults match the ones CreateDefinition sets, so an updated definition
                // looks the same as a newly created one.
                if ((state is global::App.Tables.StringStateDefinition)) {
                    definition.DefaultString = "\"\"";
                    return;
                }
                if ((state is global::App.Elements.ElementReferenceProperty2)) {
                    definition.DefaultString = "";
                    return;
                }
                definition.DefaultString = "0.0";
            }
        }
        
        /// <summary>
        /// Returns true when the row's state now calls for a different definition class than the
        /// one it has, so the caller can replace it.
        /// </summary>
        protected override bool NeedsDifferentType(global::App.Model.TableRow row, global::App.Model.PropertyDefinition definition) {
            global::App.Model.StateVariable2 state = ((global::App.Facility.StateReference)(row[2])).GetStateVariable();
            if ((state != null)) {
                global::App.Elements.ElementReferenceProperty2 elementReference = (state as global::App.Elements.ElementReferenceProperty2);
                if ((elementReference != null)) {
                    if (((elementReference.Definition() == null) 
                                || (elementReference.Definition().GetType() == typeof(global::App.Elements.ElementDefinitionBase)))) {
                        return !((definition is global::App.Storage.ExpressionPropertyDefinition));
                    }
                    if ((elementReference.Definition() is global::App.Containers.NodeObject)) {
                        return !((definition is global::App.Facility.ContainerElement));
                    }
                    if ((elementReference.Definition() is global::App.Transporters.TransporterDefinition)) {
                        return !((definition is global::App.Tokens.TransporterPropertyDefinition));
                    }
                    if ((elementReference.Definition() is global::App.Links.LinkElement)) {
                        return !((definition is global::App.Facility.LinkPropertyDefinition));
                    }
                    if ((elementReference.Definition() is global::App.Containers.EntityDefinition)) {
                        return !((definition is global::App.Storage.ObjectInstanceReferenceProperty));
                    }
                    if ((elementReference.Definition() is global::AgentModel.AgentDefinition)) {
                        return !((definition is global::App.Storage.ObjectInstanceReferenceProperty));
                    }
                    if ((elementReference.Definition() is global::App.Facility.FacilityModel)) {
                        return !((definition is global::App.Properties.ObjectReferenceProperty));
                    }
                    // For the generic element case, the cached definition must have the same
                    // concrete type as the referenced one.
                    global::App.Elements.ElementDefinitionBase elementDefinition = elementReference.Definition();
                    global::App.Elements.ElementReferenceProperty elementProperty = (definition as global::App.Elements.ElementReferenceProperty);
                    if ((elementProperty == null)) {
                        return true;
                    }
                    if ((elementProperty.GetCachedDefinition().GetType() != elementDefinition.GetType())) {
                        return true;
                    }
                    return false;
                }
                // Non-reference states expect a plain expression definition.
                if (!(definition is global::App.Storage.ExpressionPropertyDefinition)) {
                    return true;
                }
            }
            return false;
        }
        
        internal global::App.Facility.ProcessElement GetOwner() {
            return this .ownerProcess ;
        }

        public override global::App.Model.ObjectInstance CreateInstance(string name) {
            return new global::App.Experimentation.ValueInstance(this, name);
        }
        
        /// <summary>
        /// Matches on exact runtime type, so subclasses do not match. targetElement must be set
        /// before use.
        /// </summary>
        private sealed class ElementTypeFilter {
            public global::App.Elements.ElementDefinitionBase targetElement; 
            internal bool MatchesElementType(global::App.Elements.ElementDefinitionBase element) {
                return (element.GetType() == this.targetElement.GetType());
            }
        }
    }
}

namespace App.Experimentation {
    /// <summary>
    /// The object a process's ValueDefinitionFactory makes: the values of a process's state variable definitions (one property per row of its state list), read and edited as an object's properties.
    /// </summary>
    internal class ValueInstance : global::App.Model.ObjectInstance {
        public ValueInstance(global::App.Inventory.ValueDefinitionFactory definition, string name) : base(definition, name) {
        }
    }
}
