using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Collections;
using App.Commands;
using App.EditHelpers;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using App.Support;
using App.Support2;
using Commands;
using Containers;
using Dorvetec;
using PropertyGrid;
using ValueProviders;

namespace App.ListViews
{
    /// <summary>
    /// List view of a model's functions; adding and removing a function go through the project's
    /// undo manager.
    /// </summary>
    internal class ExpressionFunctionSource : ListViewBase<IItemDescriptor>
    {
        public readonly BindingList<IItemDescriptor> Items;

        private readonly ChildQuery functions;

        private readonly FacilityModel facility;

        protected override IBindingList ListViewItemsCore => Items;

        public override List<string> AdditionalFieldNames => new List<string> { "Description" };

        public ExpressionFunctionSource(ProjectController parent, ChildQuery functions, ExperimentRunner project)
            : base(parent)
        {
            Items = new DescriptorBindingList(parent, (PropertyGridContext)project.GetFacilityModel(), new IBindingList[] { functions });
            this.functions = functions;
            facility = project.GetFacilityModel();
        }

        protected override PropertyGridContext ObjectSelectionContext => facility;

        public override string Description => LocalizedStrings.ExpressionFunctionView_Description();

        /// <summary>
        /// No view state of its own is saved.
        /// </summary>
        protected override string XmlViewStateElementName => null;

        /// <summary>
        /// Adds a function with a name not yet used in the model.
        /// </summary>
        public void AddFunction()
        {
            GetController().GetProjectContext().HUX.Execute(new AddFunctionCommand(functions, facility, new ExpressionFunctionItem(facility.GetUniqueName("Function"))));
        }

        public void DeleteSelectedFunction()
        {
            if (GetSelectedItem()?.Item is ExpressionFunctionItem function)
            {
                GetController().GetProjectContext().HUX.Execute(new RemoveFunctionCommand(functions, facility, function));
            }
        }

        /// <summary>
        /// Cut is offered for a selected function of this model, which cut removes.
        /// </summary>
        public bool i()
        {
            return GetSelectedItem()?.Item is ExpressionFunctionItem function && function.IsOwnedBy(SelectionContext);
        }

        /// <summary>
        /// Copy is offered for any selected function.
        /// </summary>
        public bool J()
        {
            return GetSelectedItem()?.Item is ExpressionFunctionItem;
        }

        /// <summary>
        /// Cut: the copy is written first, and the undoable remove follows.
        /// </summary>
        public void A(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, function => GetController().GetProjectContext().HUX.Execute(new RemoveFunctionCommand(functions, facility, function)));
        }

        /// <summary>
        /// Copy: the selected function's XML goes to the clipboard.
        /// </summary>
        public void a(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, null);
        }

        private void CopyToSession(ISessionProvider sessionProvider, Action<ExpressionFunctionItem> onCopied)
        {
            if (GetSelectedItem()?.Item is ExpressionFunctionItem function)
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    // The writer must be disposed before the StringWriter is read.
                    using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, Parsing.XmlSettings.FragmentWriterSettings))
                    {
                        xmlWriter.WriteStartElement(FunctionElementName);
                        xmlWriter.WriteAttributeString("Name", function.Name);
                        xmlWriter.WriteAttributeString("Description", function.Description);
                        xmlWriter.WriteAttributeString("Expression", function.ExpressionText);
                        Parsing.XmlHelper.A(xmlWriter, "ResultType", function.ResultType);
                        Parsing.XmlHelper.A(xmlWriter, "UnitType", function.UnitType);
                        Parsing.XmlHelper.A(xmlWriter, "IsPublic", function.IsPublic);
                        Parsing.XmlHelper.A(xmlWriter, "IsDeprecated", function.IsDeprecated);
                        xmlWriter.WriteEndElement();
                    }
                    using (IClipboardPayload session = sessionProvider.GetSession())
                    {
                        session.SetString(stringWriter.ToString());
                    }
                }
                if (onCopied != null)
                {
                    onCopied(function);
                }
            }
        }

        /// <summary>
        /// Paste: a function read from the clipboard XML is added at the end of the model's
        /// functions, under its name or, when the model has one by that name, a name not yet used;
        /// Undo removes it. A null clipboard string, other XML or a failing read changes nothing
        /// and is only traced.
        /// </summary>
        public void B(ISessionProvider sessionProvider)
        {
            string text;
            using (IClipboardPayload session = sessionProvider.GetSession())
            {
                text = session.GetString();
            }
            if (text == null)
            {
                return;
            }
            try
            {
                using (StringReader stringReader = new StringReader(text))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, Parsing.XmlSettings.ReaderSettings))
                    {
                        xmlReader.MoveToContent();
                        ExpressionFunctionItem function = null;
                        Parsing.XmlHelper.A(xmlReader, FunctionElementName, attributes =>
                        {
                            Parsing.XmlHelper.A(attributes, "Name", (string name) => function = new ExpressionFunctionItem(facility.GetUniqueName(name, false)));
                            if (function == null)
                            {
                                return;
                            }
                            Parsing.XmlHelper.A(attributes, "Description", (string description) => function.Description = description);
                            Parsing.XmlHelper.A(attributes, "Expression", (string expression) => function.ExpressionText = expression);
                            Parsing.XmlHelper.A(attributes, "ResultType", (ExpressionResultType type) => function.ResultType = type);
                            Parsing.XmlHelper.A(attributes, "UnitType", (Dorvetec.DorvetecEnums.UnitType unit) => function.UnitType = unit);
                            Parsing.XmlHelper.A(attributes, "IsPublic", (bool value) => function.IsPublic = value);
                            Parsing.XmlHelper.A(attributes, "IsDeprecated", (bool value) => function.IsDeprecated = value);
                        }, null);
                        if (function != null)
                        {
                            GetController().GetProjectContext().HUX.Execute(new AddFunctionCommand(functions, facility, function));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception pasting into functions view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>The element a function is copied to the clipboard as.</summary>
        private const string FunctionElementName = "Function";

        /// <summary>
        /// Adds a function at the end of the model's functions; Undo removes it.
        /// </summary>
        private class AddFunctionCommand : IUndoableAction
        {
            private readonly ChildQuery functions;
            private readonly FacilityModel facility;
            private readonly ExpressionFunctionItem function;

            public AddFunctionCommand(ChildQuery functions, FacilityModel facility, ExpressionFunctionItem function)
            {
                this.functions = functions;
                this.facility = facility;
                this.function = function;
            }

            public void Do()
            {
                functions.Add(function);
            }

            public void Undo()
            {
                functions.Remove(function);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddExpressionFunction(), function.Name, facility.Name);
            }
        }

        /// <summary>
        /// Removes a function; Undo puts it back at its former position.
        /// </summary>
        private class RemoveFunctionCommand : IUndoableAction
        {
            private readonly ChildQuery functions;
            private readonly FacilityModel facility;
            private readonly ExpressionFunctionItem function;
            private readonly int index;

            public RemoveFunctionCommand(ChildQuery functions, FacilityModel facility, ExpressionFunctionItem function)
            {
                this.functions = functions;
                this.facility = facility;
                this.function = function;
                index = functions.IndexOf(function);
            }

            public void Do()
            {
                functions.Remove(function);
            }

            public void Undo()
            {
                functions.Insert(index, function);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveExpressionFunction(), function.Name, facility.Name);
            }
        }
    }

    /// <summary>
    /// List view of a model's input parameters; adding and removing a parameter go through the
    /// project's undo manager, as the functions view does. The selected distribution is also shown
    /// as a histogram of random samples drawn from it.
    /// </summary>
    internal class InputParameterSource : ListViewBase<IItemDescriptor>
    {
        /// <summary>The number of samples a histogram is drawn from.</summary>
        internal const int HistogramSampleCount = 10000;

        /// <summary>The number of bars of a histogram.</summary>
        internal const int HistogramBinCount = 50;

        public readonly BindingList<IItemDescriptor> Items;

        private readonly InputParameterList parameters;

        private readonly FacilityModel facility;

        private readonly BindingList<InputParameterHistogramRecord> histogramRecords = new BindingList<InputParameterHistogramRecord>();

        protected override IBindingList ListViewItemsCore => Items;

        public override List<string> AdditionalFieldNames => new List<string> { "Description" };

        public InputParameterSource(ProjectController parent, InputParameterList parameters, ExperimentRunner project)
            : base(parent)
        {
            Items = new DescriptorBindingList(parent, (PropertyGridContext)project.GetFacilityModel(), new IBindingList[] { parameters });
            this.parameters = parameters;
            facility = project.GetFacilityModel();
        }

        protected override PropertyGridContext ObjectSelectionContext => facility;

        public override string Description => LocalizedStrings.InputParameterViewDescription();

        /// <summary>
        /// No view state of its own is saved.
        /// </summary>
        protected override string XmlViewStateElementName => null;

        /// <summary>
        /// Selecting a parameter draws its histogram again.
        /// </summary>
        public override void SelectItem(IItemDescriptor descriptor)
        {
            base.SelectItem(descriptor);
            UpdateHistogram();
        }

        /// <summary>
        /// Adds a distribution parameter.
        /// </summary>
        public void AddParameter()
        {
            Add(new InputDistribution(facility));
        }

        /// <summary>
        /// Adds an expression parameter.
        /// </summary>
        public void RunSecondaryAction()
        {
            Add(new ExpressionProperty(facility));
        }

        /// <summary>
        /// Adds a table column parameter.
        /// </summary>
        public void RunTertiaryAction()
        {
            Add(new TableColumnParameter(facility));
        }

        private void Add(InputParameter2 parameter)
        {
            GetController().GetProjectContext().HUX.Execute(new AddParameterAction(GetController(), facility, parameter));
        }

        public void DeleteSelectedParameter()
        {
            if (GetSelectedItem()?.Item is InputParameter2 parameter)
            {
                GetController().GetProjectContext().HUX.Execute(new RemoveParameterAction(parameters, facility, parameter));
            }
        }

        /// <summary>
        /// Cut is offered for a selected parameter of this model, which cut removes.
        /// </summary>
        public bool k()
        {
            return GetSelectedItem()?.Item is InputParameter2 parameter && parameter.IsOwnedBy(SelectionContext);
        }

        /// <summary>
        /// Copy is offered for any selected parameter.
        /// </summary>
        public bool L()
        {
            return GetSelectedItem()?.Item is InputParameter2;
        }

        /// <summary>
        /// Cut: the copy is written first, and the undoable remove follows.
        /// </summary>
        public void A(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, RemoveParameter);
        }

        /// <summary>
        /// Copy: the selected parameter's XML goes to the clipboard.
        /// </summary>
        public void a(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, null);
        }

        private void CopyToSession(ISessionProvider sessionProvider, Action<InputParameter2> onCopied)
        {
            if (GetSelectedItem()?.Item is InputParameter2 parameter)
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    // The writer must be disposed before the StringWriter is read.
                    using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, Parsing.XmlSettings.FragmentWriterSettings))
                    {
                        parameter.WriteXml(xmlWriter);
                    }
                    using (IClipboardPayload session = sessionProvider.GetSession())
                    {
                        session.SetString(stringWriter.ToString());
                    }
                }
                if (onCopied != null)
                {
                    onCopied(parameter);
                }
            }
        }

        private void RemoveParameter(InputParameter2 parameter)
        {
            GetController().GetProjectContext().HUX.Execute(new RemoveParameterAction(parameters, facility, parameter));
        }

        /// <summary>
        /// Paste: a parameter read from the clipboard XML. Reading adds it to the model, so the add
        /// is recorded for undo, not run again. A null clipboard string or a failing read changes
        /// nothing and is only traced.
        /// </summary>
        public void B(ISessionProvider sessionProvider)
        {
            string text;
            using (IClipboardPayload session = sessionProvider.GetSession())
            {
                text = session.GetString();
            }
            if (text == null)
            {
                return;
            }
            try
            {
                using (StringReader stringReader = new StringReader(text))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, Parsing.XmlSettings.ReaderSettings))
                    {
                        xmlReader.MoveToContent();
                        LoadContext context = new LoadContext(GetController().GetEntityPaster(), LoadContext.ExperimentFormat.Clipboard);
                        InputParameter2 parameter = InputParameter2.ReadInputParameter(xmlReader, context, facility);
                        if (parameter != null)
                        {
                            GetController().GetProjectContext().HUX.Record(new AddParameterAction(GetController(), facility, parameter), null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception pasting into input parameters view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The bars of the selected parameter's histogram; empty when no distribution is selected.
        /// The list stays the same object, so a view bound to it follows each new selection.
        /// </summary>
        public BindingList<InputParameterHistogramRecord> GetHistogramRecords()
        {
            return histogramRecords;
        }

        public string GetHistogramTitle()
        {
            return LocalizedStrings.HistogramDataInformation();
        }

        /// <summary>
        /// Draws the samples from the distribution's own random stream, started as a run starts it,
        /// so a parameter shows the same histogram each time it is selected.
        /// </summary>
        private void UpdateHistogram()
        {
            histogramRecords.RaiseListChangedEvents = false;
            histogramRecords.Clear();
            if (GetSelectedItem()?.Item is InputDistribution distribution && distribution.IsHistogramable)
            {
                RandomNumberSource random = new RandomStreamCache()[distribution.GetRandomStreamNumber()];
                double[] samples = new double[HistogramSampleCount];
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] = distribution.ComputeSample(random, false);
                }
                double min = double.MaxValue;
                double max = double.MinValue;
                foreach (double sample in samples)
                {
                    min = Math.Min(min, sample);
                    max = Math.Max(max, sample);
                }
                double width = (max - min) / HistogramBinCount;
                int[] counts = new int[HistogramBinCount];
                foreach (double sample in samples)
                {
                    // The largest sample falls on the upper edge and is counted in the last bar;
                    // when all samples are equal, every one is counted in the first.
                    int bin = width > 0 ? Math.Min((int)((sample - min) / width), HistogramBinCount - 1) : 0;
                    counts[bin]++;
                }
                for (int bin = 0; bin < HistogramBinCount; bin++)
                {
                    histogramRecords.Add(new InputParameterHistogramRecord(min + bin * width, counts[bin]));
                }
            }
            histogramRecords.RaiseListChangedEvents = true;
            histogramRecords.ResetBindings();
        }

        /// <summary>
        /// Adds a parameter at the end of the model's input parameters; Undo removes it.
        /// </summary>
        internal class AddParameterAction : IUndoableAction
        {
            private readonly FacilityModel facility;
            private readonly InputParameter2 parameter;

            public AddParameterAction(ProjectController controller, FacilityModel facility, InputParameter2 parameter)
            {
                this.facility = facility;
                this.parameter = parameter;
            }

            public InputParameter2 GetAddedParameter()
            {
                return parameter;
            }

            public void Do()
            {
                facility.GetInputParameters().Add(parameter);
            }

            public void Undo()
            {
                facility.GetInputParameters().Remove(parameter);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddInputParameter(), parameter.Name, facility.Name);
            }
        }

        /// <summary>
        /// Removes a parameter; Undo puts it back at its former position.
        /// </summary>
        private class RemoveParameterAction : IUndoableAction
        {
            private readonly InputParameterList parameters;
            private readonly FacilityModel facility;
            private readonly InputParameter2 parameter;
            private readonly int index;

            public RemoveParameterAction(InputParameterList parameters, FacilityModel facility, InputParameter2 parameter)
            {
                this.parameters = parameters;
                this.facility = facility;
                this.parameter = parameter;
                index = parameters.IndexOf(parameter);
            }

            public void Do()
            {
                parameters.Remove(parameter);
            }

            public void Undo()
            {
                parameters.Insert(index, parameter);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveInputParameter(), parameter.Name, facility.Name);
            }
        }
    }

    /// <summary>
    /// One bar of an input parameter's histogram: the lower edge of the bar (X) and the number of
    /// samples in it (Y), the members the histogram chart binds to by name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class InputParameterHistogramRecord
    {
        public InputParameterHistogramRecord(double x, int y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public int Y { get; }
    }
}
