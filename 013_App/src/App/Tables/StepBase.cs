/*
 * Holds the state shared by process steps. Each step owns an input port and its exit connectors,
 * belongs to a ProcessElement, and carries a colour, a trace level, an optional breakpoint and an
 * optional exclusion expression. The exclusion's ExpressionHolder feeds the grid, the tooltip,
 * search, change subscriptions and exit routing. Saving writes a Step element whose Exit children
 * name their target by its index in Process.Steps(). Loading adds the step to its process before
 * reading it, and queues resolvable exits as PendingConnections in the caller's list. Graph walks
 * answer two questions: whether a step is reachable from an implicitly rooted step, and where a
 * path leaves a chosen set of steps.
 */
namespace App.Tables
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    using AddInContexts;
    using AutoCompleteProviders;
    using AddInRegistry;
    using AgentStatistics;
    using App.Bindings;
    using App.Elements;
    using App.Expressions2;
    using App.Expressions3;
    using App.Facility;
    using App.Model;
    using App.Tokens;
    using AutoCompleteProviders;
    using Csv;
    using Engine;
    using Parsing;
    using PropertyGrid;
    using Resources;
    using StepDefinitions;
    using ValueProviders;

    using Dorvetec;
    using Dorvetec.Containers;

    using XmlHelper = Parsing.XmlHelper;

    abstract internal partial class StepBase : ObjectInstance, IOwnershipCheck, IBreakpointable
    {
        /// <summary>
        /// Created from the definition's entry point in the constructor. Its ElementItems are the
        /// connectors leading into this step; HasInputs counts them, and the reachability walks
        /// follow them backwards through each connector's OwnerStep.
        /// </summary>
        public EntryPointPropertyInstance InputPort;
        /// <summary>
        /// Set in the constructor from the definition's exit point. FindExitRoute, LinkPrimary and
        /// ExitRoute.GetNextStep dereference it without a null check.
        /// </summary>
        public Connector PrimaryExit;
        public Connector DOV => PrimaryExit;
        public Connector ffS => PrimaryExit;
        /// <summary>
        /// What resumes a token held at this step: the primary exit, which hands it on to the next
        /// step (Resume passes whether the token comes back from a scheduled item or a wait).
        /// </summary>
        public Connector TokenResumer => PrimaryExit;
        /// <summary>
        /// Null when the definition has no AltExitPoint, which is why routing, saving and exit
        /// resolution on load check it before use.
        /// </summary>
        public Connector AlternateExit;
        /// <summary>
        /// The constructor leaves this unassigned; GetExitType reports it as SecondAlternate, and
        /// LinkSecondary links through it.
        /// </summary>
        public Connector SecondAlternateExit;
        /// <summary>
        /// The owning process. The Color setter, ProcessName, IsOwnedBy, the breakpoint methods and
        /// WriteToXml dereference it directly, so they need it set; the rename and property-change
        /// hooks tolerate null.
        /// </summary>
        public ProcessElement Process;
        internal int ReferenceCount;

        public const int DefaultId = 0;
        /// <summary>
        /// Taken from a static counter with Interlocked.Increment, so steps built on different
        /// threads still get distinct values. The counter starts at 1 and is incremented before
        /// use, so the first step gets 2.
        /// </summary>
        public readonly int InstanceId;
        private static int instanceCounter = 1;
        /// <summary>
        /// Color.Empty is the colour a new step gets, the property grid's default, and the value
        /// WriteToXml treats as unset and leaves out.
        /// </summary>
        private static readonly Color DefaultColor = Color.Empty;
        /// <summary>
        /// Compared by reference in the search-key overrides, because the parameter is typed
        /// object. Callers must pass this same instance; an equal string built at runtime would not
        /// match.
        /// </summary>
        private static object ExclusionSearchKey = "StepExclusionExpression";
        private const string StepElementName = "Step";
        private const string ExitElementName = "Exit";

        /// <summary>
        /// Backing field. ReadFromXml assigns it directly, so a loaded trace level raises no
        /// TraceLevel change notification.
        /// </summary>
        private StepTraceLevel traceLevel;
        /// <summary>
        /// Null when there is no exclusion expression; otherwise holds the text, the compiled
        /// evaluator and any compile error.
        /// </summary>
        private ExpressionHolder exclusion;
        /// <summary>
        /// Null when no breakpoint is set. SetBreakpoint, ClearBreakpoint, RestoreBreakpoint and
        /// loading keep the runtime's binding items in step with it.
        /// </summary>
        private Breakpoint breakpoint;

        public abstract void Execute(TokenRunSpace token);

        /// <summary>
        /// BindToPropertyInstances is a virtual call made from the base constructor. A derived
        /// override therefore runs before the derived constructor body, and before InputPort and
        /// the exits exist. TraceLevel is set through the property; when DefaultStepTraceLevel
        /// equals the field's default value, the setter returns early and raises nothing.
        /// </summary>
        public StepBase(Step2 stepDefinition, string name) : base(stepDefinition, name)
        {
            color = DefaultColor;
            BindToPropertyInstances();

            InputPort = (EntryPointPropertyInstance)stepDefinition.GetEntryPoint().CreateInstance(propertyGroup);
            PrimaryExit = (Connector)stepDefinition.GetExitPoint().CreateInstance(propertyGroup);
            AlternateExit = (Connector)stepDefinition.AltExitPoint?.CreateInstance(propertyGroup);
            InstanceId = System.Threading.Interlocked.Increment(ref instanceCounter);

            TraceLevel =  DefaultStepTraceLevel;
        }

        private Color color;
        protected override bool CaresAboutNameError { get { return false; } }

        protected virtual void BindToPropertyInstances()
        {
        }

        public virtual Executor CreateStepRunSpace(ProcessFlow flow)
        {
            return null;
        }

        public virtual bool IsWorthProfiling { get { return true; } }

        /// <summary>
        /// A step reporting true ends the backward search in IsImplicitlyRootedFrom with a positive
        /// answer.
        /// </summary>
        public virtual bool IsImplicitlyRooted { get { return false; } }

        public virtual bool IsInterruptible { get { return false; } }

        /// <summary>
        /// False both when the step has no input port and when its port lists no connectors.
        /// </summary>
        public bool HasInputs()
        {
            return InputPort != null && InputPort.ElementItems.Count > 0;
        }

        /// <summary>
        /// Example: a definition named "Seize" and an instance "Seize1" give "[Seize] Seize1".
        /// </summary>
        public virtual string TraceName
        {
            get { return string.Format("[{0}] {1}", definition.Name, InstanceName); }
        }

        /// <summary>
        /// Builds rich-text markup in four parts: a bold header, an optional smaller description,
        /// one line per qualifying property's TooltipText, and then the exclusion expression.
        /// Example header for instance "Pick" of definition "Seize": "&lt;b&gt;Pick&lt;/b&gt;
        /// (Seize Step)".
        /// </summary>
        public string BuildTooltip()
        {
            Step2 stepDefinition = (Step2)definition;
            string s = string.Format("<b>{0}</b> ({1} Step)", InstanceName, stepDefinition.Name);
            s += Environment.NewLine;

            if (!string.IsNullOrWhiteSpace(Description))
            {
                s += Environment.NewLine + string.Format("<size=-1>{0}<size=+1>", Description);
                s += Environment.NewLine;
            }

            bool printedNewline = false;
            foreach (PropertyInstance pi in propertyGroup)
            {
                // A property is listed when CanDisplayInPropertyGrid and bH() are true and
                // NameComparer.a on HXJ and the property's DefaultString returns false.
                if (pi.Bv().CanDisplayInPropertyGrid && pi.bH() && !NameComparer.a(pi.HXJ, pi.Bv().DefaultString))
                {
                    if (s != string.Empty)
                    {
                        s += Environment.NewLine;
                    }

                    s += pi.TooltipText;
                    printedNewline = true;
                }
            }

            // printedNewline records whether any property line was written. The extra newline
            // therefore puts a blank line between the property lines and the exclusion line only
            // when both exist.
            if (!string.IsNullOrWhiteSpace(ExclusionExpression))
            {
                if (printedNewline)
                {
                    s += Environment.NewLine;
                }

                s += Environment.NewLine + string.Format("{0}: <b>{1}</b>", ResourceStrings.Oj(), ExclusionExpression);
            }

            return s;
        }

        [AdditionalPropertyBagInstanceTypeListProperty]
        [Obfuscation(Exclude = true)]
        [System.ComponentModel.Category("General")]
        public System.Drawing.Color Color
        {
            get { return color; }
            // The field is set before notifying, and the Process call needs Process to be set.
            // ReadFromXml writes the field directly, so loading triggers neither notification.
            set
            {
                color = value;
                RaisePropertyChanged("Color");
                Process.OnStepChanged(this);
            }
        }

        public virtual string GetSummary()
        {
            return null;
        }

        [AdditionalPropertyBagInstanceTypeListProperty]
        [Obfuscation(Exclude = true)]
        [DisplayName("Process")]
        public string ProcessName
        {
            get { return Process.InstanceName; }
        }

        public bool TryAcceptName(string newName, ref string errorMessage)
        {
            return true;
        }

        /// <summary>
        /// Tells the process first, then raises Name. It then calls SetSearchItem for the step with
        /// SearchKeys.DPu, but only when Parent, its Runtime and the runtime's Model are all
        /// non-null.
        /// </summary>
        protected override void InstanceNameChanged(string oldName, string newName)
        {
            if (Process != null)
            {
                Process.OnStepRenamed(this, newName);
            }

            RaisePropertyChanged("Name");

            if (Parent != null && Parent.Runtime != null && Parent.Runtime.Model != null)
            {
                Parent.Runtime.Model.bc().SetSearchItem(this, SearchKeys.DPu, Parent.Runtime);
            }
        }

        /// <summary>
        /// The process hears about the change before the base class handles it; without a process
        /// only the base runs.
        /// </summary>
        protected override void NotifyPropertyChanged(string propertyName, string propertyValue)
        {
            if (Process != null)
            {
                Process.OnStepPropertyChanged(this);
            }

            base.NotifyPropertyChanged(propertyName, propertyValue);
        }

        /// <summary>
        /// Formats ResourceStrings.als() with the definition name as its single argument.
        /// </summary>
        public override string GetGridObjectClassName()
        {
            return string.Format(ResourceStrings.als(), definition.Name);
        }

        /// <summary>
        /// Builds the grid in a fixed order. First comes a step category and one item per property
        /// group of the definition. Then the path, routing and break-expression categories,
        /// followed by the name, description and colour items. Next come the displayable property
        /// instances, and last the exclusion expression and trace level under the routing category.
        /// </summary>
        public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext type)
        {
            Step2 stepDefinition = (Step2)definition;
            PropertyGridItem stepCategory = items.AddCategory(ResourceStrings.DE());

            // A group with a parent group first gets that parent's category added, and that
            // category is passed to PropertyGridItem.A; otherwise null is passed.
            foreach (PropertyGroup up in stepDefinition.Bw().A())
            {
                PropertyGridItem category = null;
                if (up.GetParentGroup() != null)
                {
                    category = items.AddCategory(up.GetParentGroup().Name);
                }

                items.Add(PropertyGridItem.A(up.Name, up.GetDisplayName(), category, up.Description, up.InitiallyExpanded));
            }

            PropertyGridItem pathGroup = items.AddCategory(ResourceStrings.cs());
            bool pathChanged = false; // Don't show the path field if we don't have to
            PropertyGridItem routingGroup = items.AddCategory(ResourceStrings.cP());
            // Both the routing and break-expression categories get A(false) here. The property
            // loops below call A(true) on every other d() they meet, so these two keep false.
            routingGroup.A(false);
            PropertyGridItem breakExpressionGroup = items.AddCategory(ResourceStrings.cp());
            breakExpressionGroup.A(false);

            items.Add(new PropertyGridItem(ResourceStrings.Ri(), stepCategory, InstanceName, InstanceName, PropertyGridFeel.none, ResourceStrings.RI(), new GridPropertyBase<string>(() => InstanceName, value => InstanceName = value, null, null, null, null, null, null, null)));
            items.Add(new PropertyGridItem(ResourceStrings.Rh(), stepCategory, Description, Description, PropertyGridFeel.multilineedit, ResourceStrings.RH(), new GridPropertyBase<string>(() => Description, value => Description = value, null, null, null, null, null, null, null)));
            items.Add(new PropertyGridItem(ResourceStrings.aLE(), stepCategory, Color, DefaultColor, PropertyGridFeel.color, ResourceStrings.aLd(), new GridPropertyBase<System.Drawing.Color>(() => Color, value => Color = value, null, null, null, null, null, null, null)));

            // Each displayable property yields either one item from GetGridItemProperties or, when
            // that returns null, child items from AlternateGetGridItemProperties. Both branches
            // apply the same placement rules.
            foreach (PropertyInstance pi in propertyGroup)
            {
                if (pi.Bv().CanDisplayInPropertyGrid)
                {
                    PropertyGridItem processItem = pi.GetGridItemProperties(propertyGroup.dvo);

                    if (processItem != null)
                    {
                        // An item whose property has a ParentProperty gets the item found by
                        // matching Cmf to the parent's name. Otherwise it gets
                        // items.AddCategory(processItem.B()), and SetHeader receives whether d()
                        // is now non-null.
                        if (pi.Bv().ParentProperty != null)
                        {
                            processItem.A(items.Find(p => p.Cmf == pi.Bv().ParentProperty.Name));
                        }
                        else
                        {
                            processItem.A(items.AddCategory(processItem.B()));
                            processItem.SetHeader(processItem.d() != null);
                        }

                        if (processItem.d() == pathGroup)
                        {
                            pathChanged = true;
                        }

                        if (processItem.d() != routingGroup && processItem.d() != breakExpressionGroup)
                        {
                            processItem.d().A(true);
                        }

                        processItem.SetBoldedState(pi.Bv().BZ());
                        items.Add(processItem);
                    }
                    else
                    {
                        GridItemList childProperties = new GridItemList();
                        pi.AlternateGetGridItemProperties(propertyGroup.dvo, childProperties);
                        foreach (PropertyGridItem child in childProperties)
                        {
                            // Children that already report a d() keep it; only those without one
                            // get the parent-or-new-category treatment.
                            if (child.d() == null)
                            {
                                if (pi.Bv().ParentProperty != null)
                                {
                                    child.A(items.Find(p => p.Cmf == pi.Bv().ParentProperty.Name));
                                }
                                else
                                {
                                    child.A(items.AddCategory(child.B()));
                                    child.SetHeader(child.d() != null);
                                }
                            }

                            if (child.d() == pathGroup)
                            {
                                pathChanged = true;
                            }

                            if (child.d() != routingGroup && child.d() != breakExpressionGroup)
                            {
                                child.d().A(true);
                            }

                            child.SetBoldedState(pi.Bv().BZ());
                            items.Add(child);
                        }
                    }
                }
            }

            // The exclusion item passes () => ExclusionError in a getter slot beside the value
            // getter and setter, and uses string.Empty as its default.
            items.Add(new PropertyGridItem(ResourceStrings.Oj(), routingGroup, ExclusionExpression, string.Empty, PropertyGridFeel.editWithAutoCompleteNoForeignEntries, ResourceStrings.alS(), new GridPropertyBase<string>(() => ExclusionExpression, value => ExclusionExpression = value, null, null, () => ExclusionError, null, null, null, null)));
            items.Add(new PropertyGridItem(ResourceStrings.aLH(), routingGroup, TraceLevel, DefaultStepTraceLevel, PropertyGridFeel.list, ResourceStrings.aLg(), new GridPropertyBase<StepTraceLevel>(() => TraceLevel, value => TraceLevel = value, null, null, null, null, null, null, null)));

            // Make sure we don't keep this property (just used for grouping) in the list if we didn't use it
            if (!pathChanged)
            {
                items.Remove(pathGroup);
            }

            stepCategory.A(false);

            return items;
        }

        public override bool IsOwnedBy(PropertyGridContext container)
        {
            return Process.IsOwnedBy(container);
        }

        /// <summary>
        /// Each link method passes the target step's InputPort to A on the matching exit.
        /// LinkAlternate and LinkSecondary need the step to have that exit, since AlternateExit can
        /// be null and the constructor does not assign SecondAlternateExit.
        /// </summary>
        public void LinkPrimary(StepBase s)
        {
            PrimaryExit.A(s.InputPort);
        }

        public void LinkAlternate(StepBase s)
        {
            AlternateExit.A(s.InputPort);
        }

        public void LinkSecondary(StepBase s)
        {
            SecondAlternateExit.A(s.InputPort);
        }

        [AdditionalPropertyBagInstanceTypeListProperty]
        [DisplayName("Exclusion Expression")]
        [Obfuscation(Exclude = true)]
        [System.ComponentModel.Category("Advanced Options")]
        public string ExclusionExpression
        {
            // Returns the compiled expression's ToString() when compilation produced an evaluator,
            // so the text can differ in form from what was typed. Returns empty when no expression
            // is set.
            get { return exclusion != null ? exclusion.GetDisplayText() : string.Empty; }
            set
            {
                // Only null or empty clears the expression; whitespace-only text is still
                // compiled. The holder is rebuilt on every assignment, including assigning the
                // current value. RefreshExclusion and the subscription callbacks recompile against
                // Parent that way.
                if (string.IsNullOrEmpty(value))
                {
                    exclusion = null;
                }
                else
                {
                    exclusion = new ExpressionHolder(Parent, value);
                }

                // Model notifications are skipped when the step has no process or the process has
                // no parent. Otherwise Update runs with ChangeKind.glt, then ForwardElementRenamed
                // if compilation reported an error, or ForwardElementRenamedNotify if it did not.
                if (Process != null && Process.Parent != null)
                {
                    Process.Parent.Update(FacilityModel.ChangeKind.glt);
                    if (ExclusionError != null)
                    {
                        Process.Parent.ForwardElementRenamed(this, ResourceStrings.Oj());
                    }
                    else
                    {
                        Process.Parent.ForwardElementRenamedNotify(this, ResourceStrings.Oj());
                    }
                }
            }
        }

        [AdditionalPropertyBagInstanceTypeListProperty]
        [DisplayName("Trace Level")]
        [Obfuscation(Exclude = true)]
        [System.ComponentModel.Category("Advanced Options")]
        public StepTraceLevel TraceLevel
        {
            get { return traceLevel; }
            set
            {
                if (traceLevel == value)
                {
                    return;
                }

                traceLevel = value;
                RaisePropertyChanged("TraceLevel");
            }
        }

        /// <summary>
        /// Used as the constructor's initial value, the grid's default and the value WriteToXml
        /// leaves out; an override changes all three.
        /// </summary>
        protected virtual StepTraceLevel DefaultStepTraceLevel
        {
            get { return StepTraceLevel.Default; }
        }

        /// <summary>
        /// ReadStepXmlVersion compares Exit Type text against ExitType.Alternate.ToString(), so the
        /// member names form part of the saved format.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private enum ExitType
        {
            None,
            Primary,
            Alternate
        }

        protected internal enum ExitRouting
        {
            Unrouted,
            MainExit,
            AlternateExit
        }

        /// <summary>
        /// Standalone writes the ID attribute and the Exit elements; Embedded writes neither.
        /// </summary>
        public enum WriteContext
        {
            Standalone,
            Embedded
        }

        internal void RefreshExclusion()
        {
            // Reassigns the current display text so the setter recompiles it and reruns the model
            // notifications; empty or whitespace-only text is left alone. When compilation had
            // succeeded, the reused text is the compiled ToString() form.
            string expression = ExclusionExpression;
            if (!string.IsNullOrWhiteSpace(expression))
            {
                ExclusionExpression = expression;
            }
        }

        /// <summary>
        /// Null when no expression is set; otherwise the error text that ExpressionCompiler.Compile
        /// produced.
        /// </summary>
        private string ExclusionError { get { return (exclusion == null) ? null : exclusion.GetErrorText(); } }

        /// <summary>
        /// Returns null when there is no expression; otherwise the listener is built from the
        /// compiled evaluator, which is null if compilation failed. Change kinds default and CmE
        /// recompile, and Cmd recompiles and also raises a change named ResourceStrings.Oj(). A
        /// reference of kind Indirect, or any reference while the expression has an error, also
        /// recompiles. Recompiling means assigning ExclusionExpression to itself.
        /// </summary>
        internal IParentObjectListener CreateExpressionSubscription()
        {
            if (exclusion == null)
            {
                return null;
            }

            return ReferenceListenerFactory.Create(exclusion.GetExpression(),
                (ChangeKind kind) =>
                {
                    if (kind == default || kind == ChangeKind.CmE)
                    {
                        ExclusionExpression = ExclusionExpression;
                        return;
                    }

                    if (kind == ChangeKind.Cmd)
                    {
                        ExclusionExpression = ExclusionExpression;
                        RaisePropertyChanged(ResourceStrings.Oj());
                    }
                },
                (ReferenceKind reference) =>
                {
                    if (reference == ReferenceKind.Indirect || ExclusionError != null)
                    {
                        ExclusionExpression = ExclusionExpression;
                    }
                });
        }

        #region Breakpoints

        /// <summary>
        /// Does nothing when a breakpoint already exists. The new breakpoint is added to the
        /// runtime's binding items at most once. The process is notified whether or not the step
        /// has a Parent.
        /// </summary>
        public void SetBreakpoint()
        {
            if (breakpoint != null)
            {
                return;
            }

            breakpoint = new Breakpoint(this, Process.Parent.HXo);
            if (Parent != null && !Parent.Runtime.GetBindingItems().Contains(breakpoint))
            {
                Parent.Runtime.GetBindingItems().Add(breakpoint);
            }

            Process.NotifyRepeatGroupB(this);
        }

        /// <summary>
        /// Returns null when there is nothing to clear. Otherwise it removes the breakpoint from
        /// the runtime when Parent is set, and returns a BindingPair of this step and the removed
        /// breakpoint for RestoreBreakpoint.
        /// </summary>
        public BindingPair ClearBreakpoint()
        {
            if (breakpoint == null)
            {
                return null;
            }

            if (Parent != null)
            {
                Parent.Runtime.GetBindingItems().Remove(breakpoint);
            }

            BindingPair oldBreakpoint = new BindingPair(this, breakpoint);

            breakpoint = null;

            Process.NotifyRepeatGroupB(this);

            return oldBreakpoint;
        }

        /// <summary>
        /// Ignored when a breakpoint is already set or the pair names another step. The pair must
        /// not be null, which ClearBreakpoint returns when it had nothing to clear. The same
        /// Breakpoint object is reinstated.
        /// </summary>
        public void RestoreBreakpoint(BindingPair oldBreakpoint)
        {
            if (breakpoint != null)
            {
                return;
            }

            if (oldBreakpoint.GetDefinition() != this)
            {
                return;
            }

            breakpoint = oldBreakpoint.GetProvider();

            if (Parent != null && !Parent.Runtime.GetBindingItems().Contains(breakpoint))
            {
                Parent.Runtime.GetBindingItems().Add(breakpoint);
            }

            Process.NotifyRepeatGroupB(this);
        }

        public void OnBreakpointChanged()
        {
        }

        public Breakpoint Breakpoint
        {
            get { return breakpoint; }
        }

        string IBreakpointable.GetBreakpointId()
        {
            if (Process != null)
            {
                // The process name comes first: step "Seize1" in process "Main" gives
                // "Main.Seize1"; without a process the result is just "Seize1".
                return string.Format("{1}.{0}", InstanceName, Process.InstanceName);
            }

            return InstanceName;
        }

        ExperimentRunner IBreakpointable.GetBreakpointState()
        {
            if (Parent != null)
            {
                return Parent.Runtime;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// These three overrides answer for ExclusionSearchKey, which SubmitToSearch registers, and
        /// defer to the base for any other key.
        /// </summary>
        public override string GetNameForKey(object key)
        {
            if (key == ExclusionSearchKey)
            {
                return "ExclusionExpression";
            }

            return base.GetNameForKey(key);
        }

        public override string GetDisplayNameForKey(object key)
        {
            if (key == ExclusionSearchKey)
            {
                return "Exclusion Expression";
            }

            return base.GetDisplayNameForKey(key);
        }

        public override string SearchableValueFor(object key)
        {
            if (key == ExclusionSearchKey)
            {
                return ExclusionExpression;
            }

            return base.SearchableValueFor(key);
        }

        public override void SubmitToSearch(ISearchSink sink, ExperimentRunner runner)
        {
            // Base items are submitted first, then one item for the exclusion expression, which is
            // registered even when the expression is empty.
            base.SubmitToSearch(sink, runner);
            sink.SetSearchItem(this, ExclusionSearchKey, runner);
        }

        /// <summary>
        /// Returns null and reads nothing when the reader is not on a Step element. Otherwise the
        /// whole element is captured as a string and parsed twice, once for the version and once
        /// for content. With no definition matching Type, a warning names ReadableType (or Type)
        /// through context.C for GUID-shaped types and AddWarning otherwise. A placeholder
        /// definition is then loaded instead, the branched one for version 2. The step joins the
        /// process before its body is read.
        /// </summary>
        public static StepBase ReadStep(XmlReader xmlReader, LoadContext context, ProcessElement process, IList<ProcessElement.PendingConnection> routings, Action<int> onStepRead)
        {
            if (xmlReader.Name == StepElementName)
            {
                // ReadOuterXml moves the caller's reader past the whole Step element before any
                // parsing below.
                string stepXml = xmlReader.ReadOuterXml();
                int stepxmlVer = ReadStepXmlVersion(stepXml);

                using (StringReader stringReader = new StringReader(stepXml))
                using (XmlReader stepReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                {
                    int id = -1;

                    stepReader.MoveToContent();

                    XmlHelper.A(stepReader, "ID", (int attr) => id = attr);
                    string typeString = stepReader.GetAttribute("Type");
                    string name = stepReader.GetAttribute("Name");

                    string typeNameString = typeString;
                    XmlHelper.A(stepReader, "ReadableType", (string val) => typeNameString = val);

                    Step2 stepDefinition = Step2.FindStepDefinition(typeString, context.GetContext(), process.Parent);

                    if (stepDefinition == null)
                    {
                        Guid result = Guid.Empty;
                        if (Guid.TryParse(typeString, out result))
                        {
                            context.C(string.Format(ResourceStrings.UH(), typeNameString));
                        }
                        else
                        {
                            context.AddWarning(string.Format(ResourceStrings.UH(), typeNameString), null);
                        }

                        if (stepxmlVer == 2)
                        {
                            stepDefinition = TypedStep<PlaceholderBranchedStepDefinition>.LoadSteps(context.GetContext());
                        }
                        else
                        {
                            stepDefinition = TypedStep<PlaceholderStepDefinition>.LoadSteps(context.GetContext());
                        }
                    }

                    StepBase newStep = process.AddStep(stepDefinition, name);

                    if (onStepRead != null)
                    {
                        onStepRead(id);
                    }

                    newStep.ReadFromXml(stepReader, context, routings);
                    return newStep;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Used on load to pass the saved exclusion text through the parent's GetPropertyValueFixup
        /// before it is compiled.
        /// </summary>
        private string FixupPropertyValue(LoadContext context, string instr)
        {
            return Parent.GetPropertyValueFixup(context, instr);
        }

        /// <summary>
        /// Returns 2 when the Step element has an Exit child whose Type text equals "Alternate",
        /// and 1 otherwise. Example: &lt;Step&gt;&lt;Exit Type="Alternate"
        /// NextID="4"/&gt;&lt;/Step&gt; gives 2; a step with only a Primary exit gives 1. The child
        /// callback returns the result of the Exit check.
        /// </summary>
        private static int ReadStepXmlVersion(string xml)
        {
            int retval = 1;

            using (System.IO.StringReader sr = new System.IO.StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(sr, XmlSettings.ReaderSettings))
                {
                    xmlReader.MoveToContent();

                    XmlHelper.A(xmlReader, StepElementName, null, (XmlReader childReader) =>
                        {
                            if (XmlHelper.A(childReader, ExitElementName, (XmlReader exitReader) =>
                                {
                                    XmlHelper.A(exitReader, "Type", (string typeString) =>
                                    {
                                        if (typeString == ExitType.Alternate.ToString())
                                        {
                                            retval = 2;
                                        }
                                    });
                                }, null))
                            {
                                return true;
                            }

                            return false;
                        });
                }
            }

            return retval;
        }

        /// <summary>
        /// Written as the Type attribute and matched by Step2.FindStepDefinition when loading.
        /// </summary>
        protected virtual string TypeName { get { return definition.Name; } }

        /// <summary>
        /// Written as ReadableType only when it differs from TypeName. Loading falls back to Type
        /// when ReadableType is absent, and uses it only in the missing-definition warning.
        /// </summary>
        protected virtual string ReadableTypeName { get { return TypeName; } }

        /// <summary>The name of the step's kind (for example "Seize"), as a token's current step is compared by it.</summary>
        public string CurrentStepName => ReadableTypeName;

        /// <summary>The step's kind (the Step2 it was made from).</summary>
        public PropertyGridContext dVy => definition;

        /// <summary>
        /// The body is written after the step's attributes and before the breakpoint and exits; the
        /// base writes it with WriteXml.
        /// </summary>
        protected virtual void WriteBodyToXml(XmlWriter xmlWriter, XmlWriteContext context)
        {
            WriteXml(xmlWriter, context);
        }

        /// <summary>
        /// The order is Type, ReadableType, Name, Description, then Color, ExclusionExpression and
        /// TraceLevel when not default, and ID in Standalone mode. The body, the breakpoint and, in
        /// Standalone mode, the exits follow. The ID is the step's index in Process.Steps(), the
        /// number other steps' Exit elements carry as NextID; a step at index 3 writes ID "3".
        /// </summary>
        public void WriteToXml(XmlWriter xmlWriter, XmlWriteContext context, WriteContext writeContext,
            HashSet<StepBase> selectedSteps = null)
        {
            xmlWriter.WriteStartElement(StepElementName);
            XmlHelper.a(xmlWriter, "Type", TypeName);

            if (ReadableTypeName != TypeName)
                XmlHelper.a(xmlWriter, "ReadableType", ReadableTypeName);

            XmlHelper.a(xmlWriter, "Name", InstanceName);
            XmlHelper.B(xmlWriter, "Description", Description);

            if (Color != DefaultColor)
            {
                XmlHelper.A(xmlWriter, "Color", Color);
            }

            if (!string.IsNullOrEmpty(ExclusionExpression))
            {
                XmlHelper.a(xmlWriter, "ExclusionExpression", ExclusionExpression);
            }

            if (TraceLevel != DefaultStepTraceLevel)
            {
                XmlHelper.A<StepTraceLevel>(xmlWriter, "TraceLevel", TraceLevel);
            }

            if (writeContext == WriteContext.Standalone)
            {
                XmlHelper.a(xmlWriter, "ID", Process.Steps().IndexOf(this).ToString());
            }

            WriteBodyToXml(xmlWriter, context);

            if (breakpoint != null)
            {
                breakpoint.WriteXml(xmlWriter);
            }

            // Exits are saved as a single XML element, and not as part of the body

            if (writeContext == WriteContext.Standalone)
            {
                WriteExitToXml(PrimaryExit, xmlWriter, ExitType.Primary, selectedSteps);
                WriteExitToXml(AlternateExit, xmlWriter, ExitType.Alternate, selectedSteps);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Nothing is written when the exit is null, unlinked or linked to an EndStepInstance. When
        /// selectedSteps is given, an exit linked to a step outside it is skipped too. NextID is
        /// the target's index in Process.Steps(), or -1 if the target is not in that list.
        /// </summary>
        private void WriteExitToXml(Connector exitPort, XmlWriter xmlWriter, ExitType exitType, HashSet<StepBase> selectedSteps)
        {
            if (exitPort != null && exitPort.LinkedEntryPoint != null && !(exitPort.LinkedEntryPoint.Source is EndStepInstance))
            {
                //if we are only serializing selected steps then only output the step if it was selected
                if( selectedSteps == null || selectedSteps.Contains(exitPort.LinkedEntryPoint.Source))
                {
                    xmlWriter.WriteStartElement(ExitElementName);
                    XmlHelper.a(xmlWriter, "Name", exitPort.Name);
                    XmlHelper.A<ExitType>(xmlWriter, "Type", exitType);
                    XmlHelper.a(xmlWriter, "NextID", Process.Steps().IndexOf(exitPort.LinkedEntryPoint.Source).ToString());
                    xmlWriter.WriteEndElement();
                }
            }
        }

        internal bool ReadContent(XmlReader xmlReader, LoadContext context) => ReadBodyFromXml(xmlReader, context);

        /// <summary>
        /// True means the child element was handled; false lets ReadFromXml try the breakpoint and
        /// exit forms.
        /// </summary>
        protected virtual bool ReadBodyFromXml(XmlReader xmlReader, LoadContext context)
        {
            if (ReadXml(xmlReader, context))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Called while the attributes of the step element are read, so that derived classes can read their own attributes.
        /// </summary>
        protected virtual void ReadAttributesFromXml(XmlReader xmlReader)
        {
        }

        /// <summary>
        /// The first callback handles the attributes, the second each child element. Description
        /// and ExclusionExpression go through their properties, so the exclusion is compiled and
        /// the model may be notified; Color and TraceLevel go straight to their fields.
        /// Breakpoints, whether an attribute or a child element, are read only when context.d()
        /// equals default.
        /// </summary>
        protected void ReadFromXml(XmlReader xmlReader, LoadContext context,
            IList<ProcessElement.PendingConnection> routings)
        {
            XmlHelper.A(xmlReader, StepElementName, (XmlReader attributeReader) =>
               {
                   ReadAttributesFromXml(attributeReader);

                   if (context.d() == default)
                   {
                       XmlHelper.A(xmlReader, "Breakpoint", (bool val) => { if (val) { SetBreakpoint(); } });
                   }

                   XmlHelper.A(xmlReader, "Description", (string val) => Description = val);
                   XmlHelper.A(xmlReader, "Color", (Color val) => color = val);
                   XmlHelper.A(xmlReader, "ExclusionExpression", (string val) => ExclusionExpression = FixupPropertyValue(context, val));
                   XmlHelper.A<StepTraceLevel>(xmlReader, "TraceLevel", val => traceLevel = val);
               },
               (XmlReader xmlReader_4) =>
               {
                   // Child elements are tried in order: the derived body first, then Breakpoint,
                   // then Exit; anything else returns false.
                   if (ReadBodyFromXml(xmlReader_4, context))
                   {
                       return true;
                   }
                   else if (xmlReader_4.Name == "Breakpoint" && context.d() == default)
                   {
                       // Breakpoint.FromXml can give null, in which case nothing is added.
                       // Otherwise Parent must be set, because its runtime receives the
                       // breakpoint.
                       breakpoint = Breakpoint.FromXml(xmlReader_4, context, this);

                       if (breakpoint != null)
                       {
                           Parent.Runtime.GetBindingItems().Add(breakpoint);
                       }

                       return true;
                   }
                   else if (XmlHelper.A(xmlReader_4, ExitElementName, (XmlReader exitReader) =>
                   {
                       string name = exitReader.GetAttribute("Name");
                       ExitType exitType = ExitType.None;
                       XmlHelper.A<ExitType>(exitReader, "Type", val => exitType = val);
                       int id = -1;
                       XmlHelper.A(exitReader, "NextID", (int val) => id = val);

                       // An exit whose id is still -1 is dropped. Otherwise the connector is
                       // looked up by Name among the property instances, then against the primary
                       // and alternate exits' names, and only then by Type. Example: a Name
                       // matching no property but equal to AlternateExit.Name selects
                       // AlternateExit; with no name, Type Primary selects PrimaryExit.
                       if (id != -1)
                       {
                           // Exit is of the form: <Exit Name="OutboundStation.InputBuffer.AlternateExit" Type="Alternate" NextID="8" />
                           Connector exitPort = null;

                           if (name != null)
                           {
                               exitPort = propertyGroup.GetProperty(name) as Connector;

                               if (exitPort == null)
                               {
                                   exitPort = PrimaryExit?.Name == name ? PrimaryExit : null;
                                   if (exitPort == null)
                                   {
                                       exitPort = AlternateExit?.Name == name ? AlternateExit : null;
                                   }
                               }
                           }

                           if (exitPort == null && exitType != ExitType.None)
                           {
                               if (exitType == ExitType.Primary)
                               {
                                   exitPort = PrimaryExit;
                               }
                               else if (exitType == ExitType.Alternate)
                               {
                                   exitPort = AlternateExit;
                               }
                           }

                           if (exitPort != null)
                           {
                               routings.Add(new ProcessElement.PendingConnection { Exit = exitPort, StepIndex = id });
                           }
                       }
                   }, null))
                   {
                       return true;
                   }
                   else
                   {
                       return false;
                   }

               });
        }

        /// <summary>
        /// Answers whether some incoming connector other than exitPort leads back to an implicitly
        /// rooted step. visited starts with this step, so a path looping back only through it does
        /// not count. Example: rooted A links to B, B to C and C back to B. B.IsReachableExcept
        /// with C's exit is then true through A, but false if A's link is the one excluded.
        /// </summary>
        public bool IsReachableExcept(Connector exitPort)
        {
            HashSet<StepBase> visited = new HashSet<StepBase>();
            visited.Add(this);

            List<Connector> inputsOtherThanExitPort = new List<Connector>(InputPort.ElementItems);
            inputsOtherThanExitPort.Remove(exitPort);

            if (inputsOtherThanExitPort.Any(connector => connector.OwnerStep.IsImplicitlyRootedFrom(visited)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks backwards through input connectors, depth first. The visited check comes before
        /// IsImplicitlyRooted, so a rooted step already in the set answers false. The set is shared
        /// across branches, so each step is expanded at most once per query.
        /// </summary>
        private bool IsImplicitlyRootedFrom(HashSet<StepBase> visited)
        {
            if (visited.Contains(this))
            {
                return false;
            }

            if (IsImplicitlyRooted)
            {
                return true;
            }

            visited.Add(this);

            if (new List<Connector>(InputPort.ElementItems).Any(connector => connector.OwnerStep.IsImplicitlyRootedFrom(visited)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches by reference; a null or foreign connector gives None.
        /// </summary>
        public StepExitType GetExitType(Connector exitPort)
        {
            if (exitPort != null)
            {
                if (exitPort == PrimaryExit)
                {
                    return StepExitType.Main;
                }
                else if (exitPort == AlternateExit)
                {
                    return StepExitType.Alternate;
                }
                else if (exitPort == SecondAlternateExit)
                {
                    return StepExitType.SecondAlternate;
                }
            }

            return StepExitType.None;
        }

        /// <summary>
        /// Pairs a step with the exit a route leaves by. NoRoute has a null Step, which is what
        /// callers test.
        /// </summary>
        public struct ExitRoute
        {
            public readonly StepBase Step;
            public readonly StepExitType Kind;

            public ExitRoute(StepBase step, StepExitType exitType)
            {
                Step = step;
                Kind = exitType;
            }

            /// <summary>
            /// Follows the exit's link to the next step. A None or SecondAlternate route, a null
            /// Step or an unlinked exit gives null.
            /// </summary>
            public StepBase GetNextStep()
            {
                if (Kind == StepExitType.Main)
                {
                    return Step?.PrimaryExit.LinkedEntryPoint?.Source;
                }
                else if (Kind == StepExitType.Alternate)
                {
                    return Step?.AlternateExit?.LinkedEntryPoint?.Source;
                }

                return null;
            }

            public static readonly ExitRoute NoRoute = new ExitRoute(null, StepExitType.None);
        }

        /// <summary>
        /// Searches depth first for where a chain leaves the steps for which selectedSteps.A holds,
        /// trying the primary exit before the alternate. The result names the last step inside and
        /// the exit used. Example: A links to B and B to C by primary exits, and A and B qualify
        /// but C does not; A.FindExitRoute then gives (B, Main). visitedSteps is shared, so steps
        /// reached through the primary branch are not searched again from the alternate.
        /// </summary>
        public ExitRoute FindExitRoute(RowSet<StepBase> selectedSteps, HashSet<StepBase> visitedSteps, bool alwaysReturnNextStep)
        {
            // A step that was already visited ends the search.
            if (visitedSteps.Contains(this))
            {
                return ExitRoute.NoRoute;
            }

            visitedSteps.Add(this);

            // A start step for which selectedSteps.A is false yields no route, although it is
            // already marked visited.
            if (!selectedSteps.A(this))
            {
                return ExitRoute.NoRoute;
            }

            // If there is a step on the main output (exit) port, return it.
            ExitRoute result = FindRouteTo(this, PrimaryExit, selectedSteps, visitedSteps, alwaysReturnNextStep);
            if (result.Step != null)
            {
                return result;
            }

            // Otherwise try the alternate exit, if there is one.
            if (AlternateExit == null)
            {
                return ExitRoute.NoRoute;
            }

            result = FindRouteTo(this, AlternateExit, selectedSteps, visitedSteps, alwaysReturnNextStep);
            if (result.Step != null)
            {

                return result;
            }

            return ExitRoute.NoRoute;
        }

        /// <summary>
        /// Resolves a single exit. An unlinked exit gives a route ending at source only when
        /// alwaysReturnNextStep is set. A link to a step for which selectedSteps.A is false ends
        /// the route at source, and any other link continues the search from that step.
        /// </summary>
        internal static ExitRoute FindRouteTo(StepBase source, Connector exitPort, RowSet<StepBase> selectedSteps,
                HashSet<StepBase> visitedSteps, bool alwaysReturnNextStep)
        {
            StepBase step = exitPort.LinkedEntryPoint?.Source;
            if (step == null)
            {
                if (alwaysReturnNextStep)
                {
                    return new ExitRoute(source, source.GetExitType(exitPort));
                }

                return ExitRoute.NoRoute;
            }

            // If the connected step is not among the selected steps then
            // return the exit port as the route.
            if (!selectedSteps.A(step))
            {
                return new ExitRoute(source, source.GetExitType(exitPort));
            }

            ExitRoute routing = step.FindExitRoute(
                selectedSteps, visitedSteps, alwaysReturnNextStep);

            // Have we found a step on this route yet? If so return it.
            if (routing.Step != null)
            {
                return routing;
            }

            return ExitRoute.NoRoute;
        }
    }
}
