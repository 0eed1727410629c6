using System;
using System.Globalization;
using App.Model;
using Csv;

namespace App.Elements
{
    /// <summary>
    /// The rest of ObjectReferenceProperty: the element the name refers to, looked up in the model
    /// by name and by the element class (and unique ID) its definition (ElementReferenceProperty) allows.
    /// </summary>
    internal partial class ObjectReferenceProperty
    {
        /// <summary>True while the value names nothing: empty, or the definition's text for "no element".</summary>
        private bool NamesNoElement
        {
            get
            {
                return string.IsNullOrWhiteSpace(HXJ) || NameComparer.A(HXJ, GetDefinition().NullString);
            }
        }

        /// <summary>
        /// The element of the model the value names now, or null when it names none.
        /// </summary>
        public Element bh()
        {
            if (NamesNoElement || HXm == null)
                return null;
            ElementReferenceProperty definition = GetDefinition() as ElementReferenceProperty;
            return HXm.FindElementById(HXJ.Trim(), definition?.GetElementClassType(), definition?.GetElementGuid() ?? Guid.Empty);
        }

        public Element GetReferencedElement()
        {
            return bh();
        }

        /// <summary>
        /// The check a step makes on its process name before it routes its tokens past itself
        /// (PropertyInstance.A on the object, as SubscribeStep makes it on its process name).
        /// </summary>
        public bool BelongsTo(App.Facility.ObjectRunSpace objectRunSpace) => A(objectRunSpace);

        /// <summary>
        /// The value while a model runs: the run space of the element it names in the given
        /// object's run space (the context's parent object when none is given), which the element
        /// resolver casts it to.
        /// </summary>
        protected override Engine.ExpressionValue GetValueCore(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace otherElement, bool strict)
        {
            return new Engine.ExpressionValue(bh()?.GetRunSpace(objectRunSpace ?? context.ParentObjectRunSpace));
        }

        /// <summary>
        /// The run space of the element the value names, looked up from the given object's run
        /// space (the context's parent object when none is given); null when it names none.
        /// </summary>
        public ElementRunSpace Evaluate(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace objectRunSpace)
        {
            return App.Bindings.ElementResolver.ResolveSpecificElementInParent<ElementRunSpace>(context, this, objectRunSpace);
        }

        /// <summary>The run space of the element the value names, as Evaluate finds it (StipulateLogic reads its name).</summary>
        public ElementRunSpace GetReferencedObject(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace)
        {
            return Evaluate(context, objectRunSpace);
        }

        /// <summary>The run space of the element the value names, as Evaluate finds it (a repeat group resolving its element row).</summary>
        public ElementRunSpace FindRunSpace(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace objectRunSpace, int execIndex, ElementRunSpace elementRunSpace)
        {
            return Evaluate(context, objectRunSpace);
        }

        /// <summary>
        /// The process the value names and the objects made from its lists: the values the
        /// reference passes to the process's input arguments, and the states that take its return
        /// values. They are made from the process's own lists when first asked for, and made again
        /// once the value names another process.
        /// </summary>
        private App.Facility.ProcessElement argumentsProcess;
        private ObjectInstance inputArguments;
        private ObjectInstance returnValues;

        private App.Facility.ProcessElement MatchNamedProcess()
        {
            App.Facility.ProcessElement process = bh() as App.Facility.ProcessElement;
            if (!ReferenceEquals(process, argumentsProcess))
            {
                argumentsProcess = process;
                inputArguments = null;
                returnValues = null;
            }
            return process;
        }

        /// <summary>
        /// The values passed to the input arguments of the process the value names (one property
        /// per argument the process lists); null when the definition allows no arguments or the
        /// process lists none.
        /// </summary>
        public ObjectInstance GetInputArguments()
        {
            App.Facility.ProcessElement process = MatchNamedProcess();
            if (inputArguments == null && process != null && (GetDefinition() as ElementReferenceProperty)?.AllowProcessInputArguments != false && process.RepeatGroupA().Rows.Count > 0)
                inputArguments = process.StateVariableListenerAccess().CreateInstance(GetDefinition().Name);
            return inputArguments;
        }

        /// <summary>
        /// The states that take the return values of the process the value names (one state
        /// reference per return value the process lists, in its order); null when the definition
        /// allows no return values or the process lists none.
        /// </summary>
        public ObjectInstance bT()
        {
            App.Facility.ProcessElement process = MatchNamedProcess();
            if (returnValues == null && process != null && (GetDefinition() as ElementReferenceProperty)?.AllowProcessReturnValues != false && process.RepeatGroupB().Rows.Count > 0)
                returnValues = process.RepeatGroupListenerAccess().CreateInstance(GetDefinition().Name);
            return returnValues;
        }

        /// <summary>
        /// The input arguments' values for a token the process is about to run: each argument's
        /// name with its value evaluated for the token and the object; null when there are no
        /// arguments.
        /// </summary>
        public AddInContexts.LabelAndKind[] GetStateAssignments(App.Tokens.TokenRunSpace token, App.Facility.ObjectRunSpace objectRunSpace)
        {
            ObjectInstance arguments = GetInputArguments();
            if (arguments == null)
                return null;
            System.Collections.Generic.List<AddInContexts.LabelAndKind> assignments = new System.Collections.Generic.List<AddInContexts.LabelAndKind>();
            foreach (PropertyInstance argument in arguments.propertyGroup.BY())
                assignments.Add(new AddInContexts.LabelAndKind(argument.GetDefinition().Name, argument.F(token, objectRunSpace)));
            return assignments.ToArray();
        }

        /// <summary>
        /// The object the value made was replaced by <paramref name="replacement"/>: the value names
        /// the new object, as ObjectNameProperty.b does for the objects it made.
        /// </summary>
        public void b(App.Facility.AttachedObjectType replacement)
        {
            HXJ = replacement.InstanceName;
        }

        /// <summary>
        /// Checks the value; null when it names no element (and none is required) or names an
        /// element of the model, else the message to show.
        /// </summary>
        public override string CompileValue()
        {
            if (NamesNoElement)
                return GetDefinition().RequiredValue ? string.Format(CultureInfo.CurrentCulture, "A value is required for the property '{0}'.", GetDisplayName()) : null;
            if (bh() == null)
                return string.Format(CultureInfo.CurrentCulture, "The element '{0}' named by the property '{1}' was not found.", HXJ, GetDisplayName());
            return null;
        }
    }
}
