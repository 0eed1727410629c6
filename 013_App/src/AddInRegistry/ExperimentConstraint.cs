/*
 * Holds one named experiment constraint: an expression text with its compiled form, a current
 * numeric value, and optional lower and upper bounds, where an absent bound is stored as an
 * infinity and exposed as null. Assigning Expression compiles the text against the owning
 * experiment's facility model, records any error, raises PropertyChanged and forwards a
 * notification to that model. The same class feeds a property grid through the getter and setter
 * methods at its end, and it reads and writes itself as an XML "Constraint" element. As a
 * parent-object listener it relays every model-change call to a listener built around the compiled
 * expression, whose callback recompiles the expression or refreshes its text. The owner has to be
 * set before Expression is assigned, because compiling goes through the experiment.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using AddInContexts;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using ValueProviders;

namespace AddInRegistry
{
	class ExperimentConstraint : global::GalteZa.IExperimentConstraint, System.ComponentModel.INotifyPropertyChanged, IGridObject, IParentObjectListener
	{
		#region Fields

		/// <summary>
		/// Last value passed to SetValue; the two bound checks compare it and nothing else.
		/// </summary>
		double constraintValue;

		/// <summary>
		/// Negative infinity means there is no lower bound, so GetLowerBound reports null for it,
		/// even when the infinity was written through the interface property.
		/// </summary>
		double lowerBound = double.NegativeInfinity;

		double upperBound = double.PositiveInfinity;

		Experiment2 experiment;

		string name;

		string expressionText;

		/// <summary>
		/// Compiled expression; when it is null, the Expression getter falls back to
		/// expressionText.
		/// </summary>
		IExpressionEvaluator expression;

		/// <summary>
		/// Error from the last compile, or the run-space message set in the Expression setter;
		/// while it is non-null, Refresh keeps recompiling.
		/// </summary>
		string expressionError;

		PropertyChangedEventHandler propertyChanged;

		const string ElementName = "Constraint";

		#endregion

		#region Constructor

		public ExperimentConstraint(string constraintName, Experiment2 owner)
		{
			Name = constraintName;
			experiment = owner;
		}

		#endregion

		#region Get/Set

		public double GetValue()
		{
			return constraintValue;
		}

		public void SetValue(double newValue)
		{
			constraintValue = newValue;
			OnPropertyChanged("Value");
		}

		public double? GetLowerBound()
		{
			if (double.IsNegativeInfinity(lowerBound))
			{
				return null;
			}
			return lowerBound;
		}

		/// <summary>
		/// Null maps to negative infinity, so SetLowerBound(null) makes GetLowerBound return null,
		/// while SetLowerBound(5) makes it return 5.
		/// </summary>
		public void SetLowerBound(double? bound)
		{
			if (!bound.HasValue)
			{
				lowerBound = double.NegativeInfinity;
			}
			else
			{
				lowerBound = bound.Value;
			}
			OnPropertyChanged("LowerBound");
		}

		public double? GetUpperBound()
		{
			if (double.IsPositiveInfinity(upperBound))
			{
				return null;
			}
			return upperBound;
		}

		public void SetUpperBound(double? bound)
		{
			if (!bound.HasValue)
			{
				upperBound = double.PositiveInfinity;
			}
			else
			{
				upperBound = bound.Value;
			}
			OnPropertyChanged("UpperBound");
		}

		/// <summary>
		/// With a value of 3 and a lower bound of 5 this is true; with no lower bound it is always
		/// false.
		/// </summary>
		public bool IsBelowLowerBound()
		{
			double? bound = GetLowerBound();
			if (bound.HasValue)
			{
				return constraintValue < bound.Value;
			}
			return false;
		}

		public bool IsAboveUpperBound()
		{
			double? bound = GetUpperBound();
			if (bound.HasValue)
			{
				return constraintValue > bound.Value;
			}
			return false;
		}

		/// <summary>
		/// An expression that needs a run space is not counted as evaluable, so
		/// GetEvaluableExpression returns null for it just as it does when nothing compiled.
		/// </summary>
		bool HasEvaluableExpression()
		{
			if (null == expression || expression.RequiresRunSpaceToEvaluate())
			{
				return false;
			}
			return true;
		}

		internal IExpressionEvaluator GetEvaluableExpression()
		{
			if (HasEvaluableExpression())
			{
				return expression;
			}
			return null;
		}

		/// <summary>
		/// Later Expression assignments compile against the model of this new owner.
		/// </summary>
		internal void SetExperiment(Experiment2 owner)
		{
			experiment = owner;
		}

		#endregion

		#region IExperimentConstraint Interface

		/// <summary>
		/// Gets and sets the name of the constraint.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Gets or sets the linear expression for the constraint.
		/// </summary>
		public string Expression
		{
			get
			{
				// The compiled form's text wins, so the value read back can differ in form from
				// the text that was assigned.
				if (null != expression)
				{
					return expression.ToString();
				}
				return expressionText;
			}
			set
			{
				// The old displayed text is captured before the fields change, so the change check
				// below compares the new text with it.
				String previous = Expression;
				expressionText = value;
				expressionError = null;
				// Dereferences experiment, so the owner must already be set; the compiler may also
				// fill expressionError.
				expression = ExpressionCompiler.Compile(expressionText, experiment.ModelDocument().GetFacilityModel(), false, false, true, out expressionError);
				// A compiled expression that needs a run space cannot be evaluated here, so it is
				// reported as an error that names this constraint.
				if (null != expression && !HasEvaluableExpression())
				{
					expressionError = String.Format(ResourceStrings.LK(), Name);
				}
				// When RecompileExpression assigns the current text back, this test is false, so
				// no Expression change is raised, but compilation and the model notification below
				// still run.
				if (expressionText != previous)
				{
					OnPropertyChanged("Expression");
				}
				// Which model call is made depends only on whether an error was recorded; both are
				// passed this object and "Expression".
				if (!String.IsNullOrEmpty(expressionError))
				{
					experiment.ModelDocument().GetFacilityModel().ForwardElementRenamed((IGridObject)this, "Expression");
				}
				else
				{
					experiment.ModelDocument().GetFacilityModel().ForwardElementRenamedNotify((IGridObject)this, "Expression");
				}
			}
		}
		/// <summary>
		/// This interface view stores and returns the raw infinity instead of the nullable form
		/// used by GetLowerBound and SetLowerBound.
		/// </summary>
		double global::GalteZa.IExperimentConstraint.LowerBound
		{
			get
			{
				return lowerBound;
			}
			set
			{
				lowerBound = value;
				OnPropertyChanged("LowerBound");
			}
		}
		double global::GalteZa.IExperimentConstraint.UpperBound
		{
			get
			{
				return upperBound;
			}
			set
			{
				upperBound = value;
				OnPropertyChanged("UpperBound");
			}
		}
		global::GalteZa.IExperiment global::GalteZa.IExperimentConstraint.Experiment
		{
			get
			{
				return experiment;
			}
		}

		#endregion


#region "IGridObject Interface"


		public string GetGridObjectClassName()
		{
			return ResourceStrings.oD();
		}

		public string GetGridObjectDescription()
		{
			return ResourceStrings.oc();
		}

		/// <summary>
		/// Returns the specific name of the object instance.
		/// </summary>
		public string GetGridObjectInstanceName()
		{
			return Name;
		}

		/// <summary>
		/// Returns the specific name of the object instance.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
#endregion

#region "Grid Support"


		/// <summary>
		/// Adds one category and four rows, each bound to the grid methods below; Name edits pass
		/// through ValidateName, the Expression row shows expressionError, and the bound rows use
		/// the infinities as their defaults.
		/// </summary>
		public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
		{
			PropertyGridItem category = PropertyGridItem.A(ResourceStrings.DE(), null, default(PropertyGridItem), null, true);
			items.Add(category);

			items.Add(new PropertyGridItem("Name", category, Name, null, Dorvetec.PropertyGridFeel.none, "The name of this constraint.", (IGridProperty)new GridPropertyBase<string>(GetNameForGrid, SetNameForGrid, ValidateName, default(Func<string[]>), default(Func<string>), default(Func<bool>), default(Func<bool>), default(Func<IObjectCollection>), default(Func<System.Drawing.Color>))));
			items.Add(new PropertyGridItem("Expression", category, Expression, null, Dorvetec.PropertyGridFeel.editWithAutoCompleteNoForeignEntries, "A linear constraint expression consists of one or more terms optionally multiplied by constant coefficients, then optionally added or subtracted from each other.", (IGridProperty)new GridPropertyBase<string>(GetExpressionForGrid, SetExpressionForGrid, default(PropertyValidator<string>), default(Func<string[]>), GetExpressionErrorForGrid, default(Func<bool>), default(Func<bool>), default(Func<IObjectCollection>), default(Func<System.Drawing.Color>))));
			items.Add(new PropertyGridItem("Lower Bound", category, GetLowerBound(), double.NegativeInfinity, Dorvetec.PropertyGridFeel.none, "Specifies the minimum value that should be considered acceptable for this constraint.  Values below this bound are highlighted.", (IGridProperty)new GridPropertyBase<double?>(GetLowerBoundForGrid, SetLowerBoundForGrid, default(PropertyValidator<double?>), default(Func<string[]>), default(Func<string>), default(Func<bool>), default(Func<bool>), default(Func<IObjectCollection>), default(Func<System.Drawing.Color>))));
			items.Add(new PropertyGridItem("Upper Bound", category, GetUpperBound(), double.PositiveInfinity, Dorvetec.PropertyGridFeel.none, "Specifies the maximum value that should be considered acceptable for this constraint.  Values above this bound are highlighted.", (IGridProperty)new GridPropertyBase<double?>(GetUpperBoundForGrid, SetUpperBoundForGrid, default(PropertyValidator<double?>), default(Func<string[]>), default(Func<string>), default(Func<bool>), default(Func<bool>), default(Func<IObjectCollection>), default(Func<System.Drawing.Color>))));

			return items;
		}

		/// <summary>
		/// Checks the name's form first; the uniqueness check runs only when the candidate differs
		/// from the current name and an owner exists, so keeping the same name always passes it.
		/// </summary>
		bool ValidateName(string candidate, ref string error)
		{
			if (!NameValidator.TryValidateName(candidate, ref error))
			{
				return false;
			}
			if (!NameComparer.a(candidate, Name) && null != experiment && !experiment.IsConstraintNameFree(candidate, ref error))
			{
				return false;
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Add and remove swap the delegate without a lock: if another thread changes
		/// propertyChanged between the read and the CompareExchange, the loop combines again with
		/// the newer value.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler current = propertyChanged;
				PropertyChangedEventHandler original;
				do
				{
					original = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, original);
				}
				while ((object)current != original);
			}
			remove
			{
				PropertyChangedEventHandler current = propertyChanged;
				PropertyChangedEventHandler original;
				do
				{
					original = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Remove(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, original);
				}
				while ((object)current != original);
			}
		}
		/// <summary>
		/// Raises the event with this object as sender; it does nothing when there are no
		/// subscribers.
		/// </summary>
		void OnPropertyChanged(string propertyName)
		{
			if (null != propertyChanged)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Writes the Expression getter's text, so the compiled form is stored when there is one;
		/// each bound is written only when set, formatted with the invariant culture so the decimal
		/// separator does not depend on the user's locale.
		/// </summary>
		internal void WriteXml(XmlWriter writer, XmlWriteContext context)
		{
			writer.WriteStartElement(ElementName);
			XmlHelper.a(writer, "Name", Name);
			XmlHelper.a(writer, "Expression", Expression);
			if (GetLowerBound().HasValue)
			{
				XmlHelper.a(writer, "LowerBound", GetLowerBound().Value.ToString(CultureInfo.InvariantCulture));
			}
			if (GetUpperBound().HasValue)
			{
				XmlHelper.a(writer, "UpperBound", GetUpperBound().Value.ToString(CultureInfo.InvariantCulture));
			}
			writer.WriteEndElement();
		}

		bool ReadXml(XmlReader reader, LoadContext context, Experiment2 owner)
		{
			// Attribute parsing is left to ReadAttributes, and no handler is given for child
			// elements.
			return XmlHelper.A(reader, ElementName, ReadAttributes, default(XmlHelper.ElementHandler));
		}

		/// <summary>
		/// Returns null unless the reader is on a Constraint element; the placeholder name is
		/// replaced by a non-empty Name attribute, and the constraint is added to the owner's
		/// parameters only after it has been read.
		/// </summary>
		internal static ExperimentConstraint CreateFromXml(XmlReader reader, LoadContext context, Experiment2 owner)
		{
			if (reader.Name == ElementName)
			{
				ExperimentConstraint constraint = new ExperimentConstraint("MyConstraint", owner);
				constraint.ReadXml(reader, context, owner);
				owner.Parameters().Add(constraint);
				return constraint;
			}
			return null;
		}

		#region Auto-Refresh Functionality

		/// <summary>
		/// Recompiles for indirect references, and after a failed compile, so an expression that
		/// failed is tried again on every refresh.
		/// </summary>
		public void Refresh(ReferenceKind kind)
		{
			if (kind == ReferenceKind.Indirect || null != expressionError)
			{
				RecompileExpression();
			}
		}

		/// <summary>
		/// Assigning the current text back runs the whole Expression setter again: compile, error
		/// check and model notification.
		/// </summary>
		void RecompileExpression()
		{
			Expression = Expression;
		}

		/// <summary>
		/// Builds a new listener around the current compiled expression on every call; with no
		/// compiled expression no notification is relayed and no reference is collected.
		/// </summary>
		void ForEachListener(Action<IParentObjectListener> action)
		{
			if (null != expression)
			{
				action(ReferenceListenerFactory.Create(expression, OnReferenceChanged, null));
			}
		}

		/// <summary>
		/// This and every update method below, along with CollectReferencedObjects, relays its call
		/// unchanged through ForEachListener.
		/// </summary>
		public void UpdateForParentObjectPropertyChange(PropertyDefinition source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectPropertyChange(source, change));
		}

		public void UpdateForParentObjectStateChange(StateVariable2 source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectStateChange(source, change));
		}

		public void UpdateForParentObjectEventChange(EventDefinition source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectEventChange(source, change));
		}

		public void UpdateForParentObjectMemberElementChange(Element source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectMemberElementChange(source, change));
		}

		public void UpdateForParentObjectListChange(ListDefinition source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectListChange(source, change));
		}

		public void UpdateForParentObjectListTupleChange(ListDefinition source, TableRow item, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectListTupleChange(source, item, change));
		}

		public void UpdateForParentObjectTableChange(Table2 source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectTableChange(source, change));
		}

		public void UpdateForParentObjectTableColumnChange(Table2 source, PropertyDefinition column, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectTableColumnChange(source, column, change));
		}

		public void UpdateForParentObjectTableKeyChange(Table2 source, TableRow key, PropertyInstance detail, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectTableKeyChange(source, key, detail, change));
		}

		public void UpdateForParentObjectWorkScheduleChange(WorkSchedule source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectWorkScheduleChange(source, change));
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectDayPatternChange(source, change));
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectChangeoverMatrixChange(source, change));
		}

		public void UpdateForParentObjectLookupTableChange(UserFunctionTable source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectLookupTableChange(source, change));
		}

		public void UpdateForParentObjectRateTableChange(RateTable source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectRateTableChange(source, change));
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectNeuralNetworkModelChange(source, change));
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectTokenDefinitionChange(source, change));
		}

		public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectLibraryDefinitionChange(source, change));
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNode source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectTransferPointChange(source, change));
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectExpressionFunctionChange(source, change));
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter2 source, ChangeKind change)
		{
			ForEachListener(listener => listener.UpdateForParentObjectInputParameterChange(source, change));
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
		{
			ForEachListener(listener => listener.UpdateForParentElementFunctionHasDuplicateName(functionName));
		}

		public void CollectReferencedObjects(IReferenceCollector collector)
		{
			ForEachListener(listener => listener.CollectReferencedObjects(collector));
		}

		#endregion

		#region UI Lamdas

		/// <summary>
		/// The grid methods go through the properties, so grid edits recompile and raise
		/// notifications exactly as code assignments do.
		/// </summary>
		string GetNameForGrid()
		{
			return Name;
		}

		void SetNameForGrid(string newName)
		{
			Name = newName;
		}

		string GetExpressionForGrid()
		{
			return Expression;
		}

		void SetExpressionForGrid(string newExpression)
		{
			Expression = newExpression;
		}

		string GetExpressionErrorForGrid()
		{
			return expressionError;
		}

		/// <summary>
		/// The grid sees null for an absent bound, not the infinity that is stored.
		/// </summary>
		double? GetLowerBoundForGrid()
		{
			return GetLowerBound();
		}

		void SetLowerBoundForGrid(double? bound)
		{
			SetLowerBound(bound);
		}

		double? GetUpperBoundForGrid()
		{
			return GetUpperBound();
		}

		void SetUpperBoundForGrid(double? bound)
		{
			SetUpperBound(bound);
		}

		/// <summary>
		/// Name is read before Expression, since the run-space error message formats Name; a
		/// missing or empty attribute leaves the current value, and a Name that NameComparer treats
		/// as equal is not reassigned.
		/// </summary>
		void ReadAttributes(XmlReader reader)
		{
			string nameAttribute = reader.GetAttribute("Name");
			if (!String.IsNullOrEmpty(nameAttribute))
			{
				if (!NameComparer.a(nameAttribute, Name))
				{
					Name = nameAttribute;
				}
			}
			string expressionAttribute = reader.GetAttribute("Expression");
			if (!String.IsNullOrEmpty(expressionAttribute))
			{
				Expression = expressionAttribute;
			}
			XmlHelper.A(reader, "LowerBound", ReadLowerBound);
			XmlHelper.A(reader, "UpperBound", ReadUpperBound);
		}

		/// <summary>
		/// Wraps the parsed double so the bound goes through SetLowerBound and raises its
		/// notification.
		/// </summary>
		void ReadLowerBound(double bound)
		{
			SetLowerBound(new Nullable<double>(bound));
		}

		void ReadUpperBound(double bound)
		{
			SetUpperBound(new Nullable<double>(bound));
		}

		/// <summary>
		/// The default kind and CmE recompile the expression; Cmd copies the compiled form's text
		/// into expressionText and raises Expression; any other kind is ignored.
		/// </summary>
		void OnReferenceChanged(ChangeKind change)
		{
			if (change == default(ChangeKind) || change == ChangeKind.CmE)
			{
				RecompileExpression();
				return;
			}
			if (change == ChangeKind.Cmd)
			{
				expressionText = Expression;
				OnPropertyChanged("Expression");
			}
		}

		#endregion
	}
}
