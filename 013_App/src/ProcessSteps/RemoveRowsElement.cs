/*
 * Defines the "RemoveRows" process step, which sets its icon and registers four editable
 * properties: a table name, a removal type, an object type and an object or element reference. The
 * constructor builds the property definitions in order, and CreateInstance hands each model a
 * RemoveRowsLogic object built from the same context.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tables;
using Dorvetec.DorvetecEnums;
using App.Tokens;

namespace ProcessSteps;

internal class RemoveRowsElement : TypedStep<RemoveRowsElement>
{
	public RemoveRowsElement(ModelContext context) : base("RemoveRows", context, null)
	{
		SetIcon(ResourceStrings.RemoveRowsIcon());

		//Record(ing) Properties
		TableProperty prop1 = new TableProperty("TableName");
		prop1.Description = ResourceStrings.TableNameDescription();
		prop1.DisplayName = ResourceStrings.TableNameDisplayName();
		prop1.CategoryName = ResourceStrings.RecordingCategory();
		// The table name defaults to empty and is not required, so the step can be saved without
		// one.
		prop1.DefaultString = String.Empty;
		prop1.RequiredValue = false;

		EnumPropertyDefinition prop2 = new EnumPropertyDefinition("RemovalType", typeof(Dorvetec.DorvetecEnums.RemoveRowsType));
		prop2.DisplayName = ResourceStrings.RemovalTypeDisplayName();
		prop2.Description = ResourceStrings.RemovalTypeDescription();
		prop2.CategoryName = ResourceStrings.RecordingCategory();
		prop2.DefaultString = RemoveRowsType.ByID.ToString();

		EnumPropertyDefinition prop3 = new EnumPropertyDefinition("ObjectType", typeof(Dorvetec.DorvetecEnums.RemoveRowsObjectType));
		prop3.DisplayName = ResourceStrings.ObjectTypeDisplayName();
		prop3.Description = ResourceStrings.ObjectTypeDescription();
		prop3.CategoryName = ResourceStrings.EntriesCategory();
		prop3.DefaultString = RemoveRowsObjectType.AssociatedObject.ToString();
		// Links ObjectType's visibility to the RemovalType property, and the reference property
		// below is linked to ObjectType in turn.
		prop3.HiddenExpression = prop2;
		prop3.SetUIUpdateFrequency(1.0);

		ElementReferenceProperty prop4 = new ElementReferenceProperty("ObjectOrElement");
		prop4.DisplayName = ResourceStrings.ObjectOrElementDisplayName();
		prop4.Description = ResourceStrings.ObjectOrElementDescription();
		prop4.CategoryName = ResourceStrings.EntriesCategory();
		prop4.DefaultString = String.Empty;
		prop4.RequiredValue = false;
		prop4.HiddenExpression = prop3;
		prop4.SetUIUpdateFrequency(3.0);

		PropertyDefinitions.Add(prop1);
		PropertyDefinitions.Add(prop2);
		PropertyDefinitions.Add(prop3);
		PropertyDefinitions.Add(prop4);
	}

	/// <summary>
	/// A new RemoveRowsLogic is returned on every call, sharing this step's Context and tagged with
	/// the given model ID.
	/// </summary>
	public override ObjectInstance CreateInstance(string modelID)
	{
		return new RemoveRowsLogic(modelID, Context);
	}
}
