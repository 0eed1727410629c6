namespace App.Properties
{
    using System.Collections.Generic;
    using System.Linq;
    using App.Facility;
    using App.Model;
    using Csv;

    /// <summary>
    /// A property whose value names an object instance (an entity type, a node, a link, a
    /// dispatcher). The text is matched against the instances of the referenced definition.
    /// </summary>
    internal partial class ObjectNameProperty : PropertyInstance, GalteZa.IIntelligentObjectReferencePropertyReader
    {
        public ObjectNameProperty(ObjectReferenceProperty definition, TableRow row)
            : base(definition, row)
        {
        }

        /// <summary>The definition of this property.</summary>
        public ObjectReferenceProperty Owner => (ObjectReferenceProperty)GetDefinition();

        /// <summary>
        /// The object the value names, among the objects of the model the property's object stands
        /// in; null for no name, the definition's null text, or a name no object has.
        /// </summary>
        public AttachedObjectType bL()
        {
            if (string.IsNullOrWhiteSpace(HXJ) || NameComparer.A(HXJ, GetDefinition().NullString) || HXm == null)
                return null;
            string reference = HXJ.Trim();
            return GetPossibleObjectInstances(HXm, reference).FirstOrDefault(instance => InstanceNameMatcher(instance, reference));
        }

        /// <summary>The object the value names (as <see cref="bL"/>).</summary>
        public AttachedObjectType HzA => bL();

        /// <summary>The object whose row holds the value; null for a row no placed object holds.</summary>
        public AttachedObjectType HXk => GetRow()?.Owner as AttachedObjectType;

        /// <summary>The value compiled as an expression when it names no object (a state or function that gives one, as a token's DestinationNode); else null.</summary>
        private Engine.IExpressionEvaluator expression;

        /// <summary>Checks the value and, when it names no object, compiles it as an expression against the model, as ExpressionProperty compiles its value.</summary>
        public override string CompileValue()
        {
            string error = base.CompileValue();
            expression = error == null && HXm != null && !string.IsNullOrWhiteSpace(HXJ) && !NameComparer.A(HXJ, GetDefinition().NullString) && bL() == null
                ? global::App.Memory.ExpressionCompiler.Compile(HXJ, HXm, true, true, true, out _) : null;
            return error;
        }

        /// <summary>
        /// The run space of the object the value names, in the run of the given object run space
        /// (the context's parent object when none is given): the named object's own run space among
        /// those of the model it is placed in (Element.GetRunSpace walks up to it); for a value that
        /// names no object, the element its expression gives. Null when it gives none. A name names
        /// the same object in every row, so the row index is not read; the callers pass no element
        /// run space.
        /// </summary>
        public global::App.Elements.ElementRunSpace A(global::AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace runSpace, global::App.Elements.ElementRunSpace elementRunSpace, int index)
        {
            AttachedObjectType target = bL();
            if (target == null)
                return expression?.GetExpressionValue(context, runSpace ?? context?.ParentObjectRunSpace, elementRunSpace, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, null, false, new global::AutoCompleteProviders.ThrowingErrorSink()).GetElement();
            return target.GetRunSpace(runSpace ?? context?.ParentObjectRunSpace);
        }

        /// <summary>
        /// The value while a model runs, as the run's resolvers read it (ElementResolver's
        /// GetObjectRunSpace): the run space of the object the value names (see <see cref="A"/>);
        /// nothing when it names none.
        /// </summary>
        protected override Engine.ExpressionValue GetValueCore(global::AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, global::App.Elements.ElementRunSpace element, global::App.Elements.ElementRunSpace otherElement, bool strict)
        {
            global::App.Elements.ElementRunSpace named = A(context, objectRunSpace, element, -1);
            return named == null ? Engine.ExpressionValue.NothingValue : new Engine.ExpressionValue(named);
        }

        /// <summary>The run space of the named object as an object run space (see <see cref="A"/>); null when it is none.</summary>
        public ObjectRunSpace GetReferenceRunSpaceProperty(global::AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace runSpace, int index, global::App.Elements.ElementRunSpace elementRunSpace)
        {
            return A(context, runSpace, elementRunSpace, index) as ObjectRunSpace;
        }

        /// <summary>The run space of the named object (see <see cref="A"/>).</summary>
        public global::App.Elements.ElementRunSpace GetReferencedObject(global::AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace runSpace, global::App.Elements.ElementRunSpace elementRunSpace)
        {
            return A(context, runSpace, elementRunSpace, -1);
        }

        /// <summary>The named object's run-time data in the run spaces an add-in's execution context gives (an object reference property of an add-in step); null when it names none.</summary>
        public GalteZa.IIntelligentObjectRuntimeData GetIntelligentObjectReference(GalteZa.IExecutionContext context)
        {
            global::App.Memory.ExecutionContextBase executionContext = (global::App.Memory.ExecutionContextBase)context;
            return GetReferenceRunSpaceProperty(executionContext.GetModelObject(), executionContext.GetParentObject(), -1, null)?.GetRuntimeData();
        }

        /// <summary>The value used when the user gave none; the definition's default unless a kind of name property knows better.</summary>
        protected virtual string GetImplicitDefault(string tableName)
        {
            return GetDefinition().DefaultString;
        }

        /// <summary>True when the instance is the one named (names compare as the model compares names).</summary>
        protected virtual bool InstanceNameMatcher(AttachedObjectType instance, string name)
        {
            return instance != null && NameComparer.AreEqual(instance.InstanceName, name);
        }

        /// <summary>The instances of the definition whose names match the reference.</summary>
        protected virtual IEnumerable<AttachedObjectType> GetPossibleObjectInstances(FacilityModel objectOfType, string reference)
        {
            if (objectOfType == null || string.IsNullOrEmpty(reference))
                return Enumerable.Empty<AttachedObjectType>();
            return objectOfType.FindElements2(reference);
        }
    }
}
