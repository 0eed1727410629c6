/*
 * Defines a step that points an object's table row reference at a chosen row. SetRowStep declares
 * six properties (table, row number, object type, object or element, condition and an unset-all
 * flag) and creates SetRowInstance objects, which bind those properties by name. Execute checks
 * the condition, resolves the target (the token itself or a referenced object), optionally clears
 * its row references, resolves the table and validates the row number against the row count. It
 * then sets the row by one of two paths: shared tables only on a traveling entity that is not a
 * static population parent, other tables on any element. Every path ends by sending the token out
 * of the primary exit, and the two load overrides map older names and defaults onto the current
 * properties.
 */
using System;

namespace Steps;

internal class SetRowStep : App.Facility.TypedStep<SetRowStep>
{
	public SetRowStep(AgentStatistics.ModelContext context)
		: base("SetRow", context, null)
	{
		this.n(AddInContexts.ResourceStrings.alJ());
		App.Tables.TableProperty tableName = new App.Tables.TableProperty("TableName")
		{
			DisplayName = AddInContexts.ResourceStrings.aJv(),
			Description = AddInContexts.ResourceStrings.aJV(),
			CategoryName = AddInContexts.ResourceStrings.cs(),
			DefaultString = string.Empty,
			RequiredValue = false
		};
		App.Storage.ExpressionPropertyDefinition rowNumber = new App.Storage.ExpressionPropertyDefinition("RowNumber")
		{
			DisplayName = AddInContexts.ResourceStrings.aJt(),
			Description = AddInContexts.ResourceStrings.aJT(),
			CategoryName = AddInContexts.ResourceStrings.cs(),
			DefaultString = string.Empty,
			RequiredValue = false
		};

		App.Storage.EnumPropertyDefinition objectType = new App.Storage.EnumPropertyDefinition("ObjectType", typeof(Dorvetec.DorvetecEnums.SetTableObjectType))
		{
			DisplayName = AddInContexts.ResourceStrings.aJs(),
			Description = AddInContexts.ResourceStrings.aJS(),
			CategoryName = AddInContexts.ResourceStrings.cP(),
			DefaultString = Dorvetec.DorvetecEnums.SetTableObjectType.AssociatedObject.ToString()
		};
		App.Elements.ElementReferenceProperty objectOrElement = new App.Elements.ElementReferenceProperty("ObjectOrElement");
		objectOrElement.DisplayName = AddInContexts.ResourceStrings.aJr();
		objectOrElement.Description = AddInContexts.ResourceStrings.aJR();
		objectOrElement.CategoryName = AddInContexts.ResourceStrings.cP();
		objectOrElement.DefaultString = string.Empty;
		objectOrElement.RequiredValue = false;
		((App.Model.PropertyDefinition)objectOrElement).HXa = (App.Properties.NumericPropertyDefinition)objectType;
		objectOrElement.d(3.0);

		App.Storage.ExpressionPropertyDefinition setRowCondition = new App.Storage.ExpressionPropertyDefinition("SetRowCondition")
		{
			DisplayName = AddInContexts.ResourceStrings.aJu(),
			Description = AddInContexts.ResourceStrings.aJU(),
			CategoryName = AddInContexts.ResourceStrings.cP(),
			DefaultString = string.Empty,
			RequiredValue = false
		};
		App.Storage.BooleanPropertyDefinition unsetAllRowsFirst = new App.Storage.BooleanPropertyDefinition("UnsetAllRowsFirst")
		{
			DisplayName = AddInContexts.ResourceStrings.aJw(),
			Description = AddInContexts.ResourceStrings.aJW(),
			CategoryName = AddInContexts.ResourceStrings.cP(),
			DefaultBooleanValue = false
		};
		// These definition names are the exact strings BindToPropertyInstances searches for, so
		// renaming one needs the matching string changed there too.
		this.Bw().Add(tableName);
		this.Bw().Add(rowNumber);
		this.Bw().Add(objectType);
		this.Bw().Add(objectOrElement);
		this.Bw().Add(setRowCondition);
		this.Bw().Add(unsetAllRowsFirst);
	}

	public override App.Model.ObjectInstance CreateInstance(string name)
	{
		return new SetRowInstance(name, base.HXo);
	}
}

internal class SetRowInstance : App.Facility.DefinitionBase<SetRowStep>
{
	private App.Tables.CellReferenceEvaluator tableNameProperty;
	private App.Storage.EnumPropertyItem objectTypeProperty;
	private App.Storage.ExpressionProperty setRowConditionProperty;
	private App.Elements.ObjectReferenceProperty objectOrElementProperty;
	private App.Storage.ExpressionProperty rowNumberProperty;
	private App.Storage.BooleanProperty unsetAllRowsFirstProperty;

	public SetRowInstance(string name, AgentStatistics.ModelContext context)
		: base(name, context)
	{
	}

	/// <summary>
	/// Each field is found by exact property name and cast with as, so a name mismatch or a
	/// different type leaves that field null; base binding runs last.
	/// </summary>
	protected override void BindToPropertyInstances()
	{
		tableNameProperty = propertyGroup.A((App.Model.PropertyInstance y) => y.Name == "TableName", App.Bindings.RuleOrigin.Cod) as App.Tables.CellReferenceEvaluator;
		rowNumberProperty = propertyGroup.A((App.Model.PropertyInstance y) => y.Name == "RowNumber", App.Bindings.RuleOrigin.Cod) as App.Storage.ExpressionProperty;
		objectTypeProperty = propertyGroup.A((App.Model.PropertyInstance y) => y.Name == "ObjectType", App.Bindings.RuleOrigin.Cod) as App.Storage.EnumPropertyItem;
		objectOrElementProperty = propertyGroup.A((App.Model.PropertyInstance y) => y.Name == "ObjectOrElement", App.Bindings.RuleOrigin.Cod) as App.Elements.ObjectReferenceProperty;
		setRowConditionProperty = propertyGroup.A((App.Model.PropertyInstance y) => y.Name == "SetRowCondition", App.Bindings.RuleOrigin.Cod) as App.Storage.ExpressionProperty;
		unsetAllRowsFirstProperty = propertyGroup.A((App.Model.PropertyInstance y) => y.Name == "UnsetAllRowsFirst", App.Bindings.RuleOrigin.Cod) as App.Storage.BooleanProperty;
		base.BindToPropertyInstances();
	}

	public App.Tables.CellReferenceEvaluator TableNameProperty()
	{
		return tableNameProperty;
	}

	public App.Storage.ExpressionProperty RowNumberProperty()
	{
		return rowNumberProperty;
	}

	public App.Storage.EnumPropertyItem ObjectTypeProperty()
	{
		return objectTypeProperty;
	}

	public App.Elements.ObjectReferenceProperty ObjectOrElementProperty()
	{
		return objectOrElementProperty;
	}

	public App.Storage.ExpressionProperty SetRowConditionProperty()
	{
		return setRowConditionProperty;
	}

	public App.Storage.BooleanProperty UnsetAllRowsFirstProperty()
	{
		return unsetAllRowsFirstProperty;
	}

	public override void Execute(App.Tokens.TokenRunSpace token)
	{
		// The step is skipped only when the condition's A value is non-zero and the condition
		// evaluates to zero or less. A condition evaluating to 0 sends the token straight out with
		// no row change, while an A value of 0.0 means no check at all.
		if (this.SetRowConditionProperty().A(token, token.ParentObjectRunSpace2) != 0.0 && (double)this.SetRowConditionProperty().F(token, token.ParentObjectRunSpace2) <= 0.0)
		{
			PrimaryExit.A(token, false);
			return;
		}
		Dorvetec.DorvetecEnums.SetTableObjectType setTableObjectType = (Dorvetec.DorvetecEnums.SetTableObjectType)(object)this.ObjectTypeProperty().GetEnumValue(token, token.ParentObjectRunSpace2);
		App.Elements.ElementRunSpace element;
		// For Token the token itself is the target; otherwise the element is resolved from the
		// object type and reference properties.
		if (setTableObjectType == Dorvetec.DorvetecEnums.SetTableObjectType.Token)
		{
			element = token;
		}
		else
		{
			element = App.Bindings.ElementResolver.ResolveElementFromObject<App.Elements.ElementRunSpace>((AutoCompleteProviders.IRunSpaceContext)token, this.ObjectTypeProperty(), (App.Model.PropertyInstance)(object)this.ObjectOrElementProperty(), true, false);
		}
		// When no target resolves, the token leaves without any change or error report.
		if (element == null)
		{
			PrimaryExit.A(token, false);
			return;
		}
		// Clearing happens before the table is resolved and the row validated, so it takes effect
		// even if the table is not owned or the row later fails validation.
		if (this.UnsetAllRowsFirstProperty().A(token, token.ParentObjectRunSpace2))
		{
			if (token.TraceFlag)
			{
				string message = string.Format((setTableObjectType == Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? AddInContexts.ResourceStrings.atz() : AddInContexts.ResourceStrings.atZ(), element.HierarchicalName);
				token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
			}
			element.TableRows.Clear();
		}
		App.Definitions.TableSource table = App.Bindings.ElementResolver.ResolveConnection((AutoCompleteProviders.IRunSpaceContext)token, this.TableNameProperty(), (App.Facility.ObjectRunSpace)null);
		// A table that is not IsOwned ends the step with no report, after any clearing above.
		if (!table.IsOwned())
		{
			PrimaryExit.A(token, false);
			return;
		}
		int rowCount = table.CountRows(element.TableRows);
		// An empty table is reported against the TableName property; with a count of 0 the range
		// check below also fails for any row above zero.
		if (rowCount == 0)
		{
			if (token.TraceFlag)
			{
				App.Tables.Table2.TraceReferences(element.TableRows, ((setTableObjectType != Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? "Object/Element" : "Token") + " (" + element.HierarchicalName + ")", token, ((App.Elements.ElementRunSpace)token).GetRunSpaceContext(), null);
			}
			string format = ((setTableObjectType == Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? AddInContexts.ResourceStrings.mI() : AddInContexts.ResourceStrings.mG());
			App.Bindings.ErrorReporter.Report(token, (App.Model.PropertyInstance)(object)this.TableNameProperty(), string.Format(format, new object[2]
			{
				element.HierarchicalName,
				table.QualifiedName
			}));
		}
		// When the RowNumber A value is 0.0, the default is 0 for shared tables and 1 otherwise. A
		// given value is floored, e.g. 2.7 gives row 2 and -0.5 gives -1.
		int rowNumber = ((this.RowNumberProperty().A(token, token.ParentObjectRunSpace2) == 0.0) ? ((!table.IsSharedTable()) ? 1 : 0) : ((int)Math.Floor((double)this.RowNumberProperty().F(token, token.ParentObjectRunSpace2))));
		// Shared tables accept row 0, which the messages below show as <BeforeFirst>; other tables
		// start at 1. Example: a non-shared table with 4 rows allows 1 to 4, so row 5 is reported
		// with that range.
		int firstRow = ((!table.IsSharedTable()) ? 1 : 0);
		// An out-of-range row is reported against RowNumber, and the code after this block still
		// uses that row.
		if (rowNumber < firstRow || rowNumber > rowCount)
		{
			if (token.TraceFlag)
			{
				App.Tables.Table2.TraceReferences(element.TableRows, ((setTableObjectType != Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? "Object/Element" : "Token") + " (" + element.HierarchicalName + ")", token, ((App.Elements.ElementRunSpace)token).GetRunSpaceContext(), null);
			}
			string format2 = ((setTableObjectType == Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? AddInContexts.ResourceStrings.mJ() : AddInContexts.ResourceStrings.mH());
			App.Bindings.ErrorReporter.Report(token, (App.Model.PropertyInstance)(object)this.RowNumberProperty(), string.Format(format2, new object[5]
			{
				element.HierarchicalName,
				rowNumber,
				table.QualifiedName,
				firstRow,
				rowCount
			}));
		}

		// Complete differently if static vs dynamic table.
		if (table.IsSharedTable())
		{
			// Shared tables can only be set on a dynamic entity; other targets are reported here
			// and the step exits.
			App.Containers.TravelingEntity entity = element as App.Containers.TravelingEntity;
			// The error is reported against ObjectType, and the token leaves without setting the
			// row.
			if (entity == null || entity.IsAgentPopulationStaticParent)
			{
				if (token.TraceFlag)
				{
					App.Tables.Table2.TraceReferences(element.TableRows, ((setTableObjectType != Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? "Object/Element" : "Token") + " (" + element.HierarchicalName + ")", token, ((App.Elements.ElementRunSpace)token).GetRunSpaceContext(), null);
				}

				string format3 = ((setTableObjectType == Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? AddInContexts.ResourceStrings.mi() : AddInContexts.ResourceStrings.mg());
				App.Bindings.ErrorReporter.Report(token, (App.Model.PropertyInstance)(object)this.ObjectTypeProperty(), string.Format(format3, new object[3]
				{
					element.HierarchicalName,
					(rowNumber == 0) ? "<BeforeFirst>" : rowNumber.ToString(),
					table.QualifiedName
				}));
				PrimaryExit.A(token, false);
				return;
			}

			if (token.TraceFlag)
			{
				string message2 = string.Format(AddInContexts.ResourceStrings.aUA(), entity.HierarchicalName, (rowNumber == 0) ? "<BeforeFirst>" : rowNumber.ToString(), table.QualifiedName);
				token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message2);
			}

			// Rows are 1-based here and the fence value is row minus one, so row 3 becomes 2 and
			// row 0 becomes -1.
			string error = entity.TableRows.FormatFenceByLink(table, table.RunSpace, (App.Definitions.FenceSpec)(rowNumber - 1), (AutoCompleteProviders.IRunSpaceContext)token);
			// A failure message from FormatFenceByLink on a shared table is reported only when the
			// context's IsSequenceErrorThrown is set; otherwise it is dropped.
			if (error != null && ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().IsSequenceErrorThrown())
			{
				if (token.TraceFlag)
				{
					App.Tables.Table2.TraceReferences(entity.TableRows, "Entity (" + entity.HierarchicalName + ")", token, ((App.Elements.ElementRunSpace)token).GetRunSpaceContext(), null);
				}

				string format4 = AddInContexts.ResourceStrings.mh();
				object[] args = new object[4]
				{
					entity.HierarchicalName,
					rowNumber,
					table.QualifiedName,
					error
				};
				error = string.Format(format4, args);
				App.Bindings.ErrorReporter.Report(token, error);
			}

			// The entity's rank follows the new row when job steps are set on the sequence, or
			// when the entity's primary table is this same table.
			if (((App.Elements.ElementRunSpace)entity).GetRunSpaceContext().IsJobStepSetOnSequence() || entity.TableRows.PrimaryTable == table.Table)
			{
				if (((App.Elements.ElementRunSpace)entity).GetRunSpaceContext().IsJobStepSetOnSequence())
				{
					// The warning compares the requested row with the row found in the entity's
					// primary table. For example, row 3 against a found row 2 raises
					// SetRow_InvalidCurrentJobStepRow, and the rank is still set to 2 below.
					int jobStepRow = entity.TableRows.PrimaryTable.FindRowIndex(token, table.Element, table.RunSpace);
					if (rowNumber > jobStepRow)
					{
						((App.Elements.ElementRunSpace)entity).GetRunSpaceContext().runtimeWarningHandler(token.ParentObjectRunSpace2, new App.Diagnostics.RuntimeWarning("SetRow_InvalidCurrentJobStepRow"), token, AddInContexts.ResourceStrings.InvalidCurrentJobStepRowHeading(), string.Format(AddInContexts.ResourceStrings.InvalidCurrentJobStepRowBody(), new object[5]
						{
							((App.Elements.ElementRunSpace)entity).GetHierarchicalDisplayName(),
							entity.TableRows.PrimaryTable.Name,
							jobStepRow,
							rowNumber,
							table.Table.Name
						}), null);
					}
				}

				// Uses the same minus-one conversion as the fence, so row 1 gives rank 0.
				entity.SetRank(rowNumber - 1);
			}
		}
		else
		{
			if (token.TraceFlag)
			{
				string message3 = string.Format((setTableObjectType == Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? AddInContexts.ResourceStrings.aUa() : AddInContexts.ResourceStrings.aUA(), element.HierarchicalName, rowNumber.ToString(), table.QualifiedName);
				token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message3);
			}

			// Unlike the shared path, any error from a non-shared table is always reported.
			string error2 = element.TableRows.FormatFenceByLink(table, table.RunSpace, (App.Definitions.FenceSpec)(rowNumber - 1), (AutoCompleteProviders.IRunSpaceContext)token);
			if (error2 != null)
			{
				if (token.TraceFlag)
				{
					App.Tables.Table2.TraceReferences(element.TableRows, ((setTableObjectType != Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? "Object/Element" : "Token") + " (" + element.HierarchicalName + ")", token, ((App.Elements.ElementRunSpace)token).GetRunSpaceContext(), null);
				}

				string format5 = ((setTableObjectType == Dorvetec.DorvetecEnums.SetTableObjectType.Token) ? AddInContexts.ResourceStrings.mj() : AddInContexts.ResourceStrings.mh());
				object[] args2 = new object[4]
				{
					element.HierarchicalName,
					rowNumber,
					table.QualifiedName,
					error2
				};
				error2 = string.Format(format5, args2);
				App.Bindings.ErrorReporter.Report(token, error2);
			}
		}
		// Both paths reach this exit, whether or not an error was reported.
		PrimaryExit.A(token, false);
	}

	/// <summary>
	/// For load contexts whose L() is 3 to 6 inclusive, ObjectType's HXJ is set to Token before the
	/// base class applies its own defaults.
	/// </summary>
	public override void LoadOldDefaultValuesForLoadFrom(AddInContexts.LoadContext loadContext)
	{
		if (loadContext.L() >= 3 && loadContext.L() <= 6)
		{
			ObjectTypeProperty().HXJ = Dorvetec.DorvetecEnums.SetTableObjectType.Token.ToString();
		}
		base.LoadOldDefaultValuesForLoadFrom(loadContext);
	}

	public override App.Model.PropertyInstance GetPropertyForLoad(string propertyName, AddInContexts.LoadContext loadContext)
	{
		// Older property names are redirected: ElementName when L() is below 40, and both
		// ClearAllTableReferences names below 237, each compared with NameComparer.a. Every other
		// name falls through to the base.
		if (loadContext.L() < 40 && Csv.NameComparer.a(propertyName, "ElementName"))
		{
			return ObjectOrElementProperty();
		}
		if (loadContext.L() < 237 && (Csv.NameComparer.a(propertyName, "ClearAllTableReferences") || Csv.NameComparer.a(propertyName, "ClearAllTableReferencesFirst")))
		{
			return UnsetAllRowsFirstProperty();
		}
		return base.GetPropertyForLoad(propertyName, loadContext);
	}
}
