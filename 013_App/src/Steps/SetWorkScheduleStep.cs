/*
 * Defines a step that assigns a new work schedule to a resource. The step declares the resource
 * type, a resource reference tied to that type and the schedule name, and SetWorkScheduleInstance
 * binds them by name. Execute resolves the resource, reports an error when its capacity type is
 * not Fixed, looks up the named schedule, traces, and passes the schedule to the resource state.
 * The token always leaves by the primary exit, including when no resource resolves.
 */
using System;

namespace Steps;

[Dorvetec.Containers.StepCategory("Regular")]
internal class SetWorkScheduleStep : App.Facility.TypedStep<SetWorkScheduleStep>
{
	public SetWorkScheduleStep(AgentStatistics.ModelContext context)
		: base("SetWorkSchedule", context, null)
	{
		this.n(AddInContexts.ResourceStrings.alj());
		App.Storage.EnumPropertyDefinition resourceType = new App.Storage.EnumPropertyDefinition("ResourceType", typeof(Dorvetec.DorvetecEnums.ResourceType))
		{
			DisplayName = AddInContexts.ResourceStrings.aJz(),
			Description = AddInContexts.ResourceStrings.aJZ(),
			CategoryName = AddInContexts.ResourceStrings.cs(),
			DefaultString = Dorvetec.DorvetecEnums.ResourceType.AssociatedObject.ToString()
		};
		App.Elements.ElementReferenceProperty resourceObject = new App.Elements.ElementReferenceProperty("ResourceObject")
		{
			DisplayName = AddInContexts.ResourceStrings.aJy(),
			Description = AddInContexts.ResourceStrings.aJY(),
			CategoryName = AddInContexts.ResourceStrings.cs(),
			DefaultString = string.Empty,
			RequiredValue = false
		};
		((App.Model.PropertyDefinition)resourceObject).HXa = (App.Properties.NumericPropertyDefinition)resourceType;
		resourceObject.d(2.0);
		App.Tables.ScheduleProperty newWorkScheduleName = new App.Tables.ScheduleProperty("NewWorkScheduleName")
		{
			DisplayName = AddInContexts.ResourceStrings.aJx(),
			Description = AddInContexts.ResourceStrings.aJX(),
			CategoryName = AddInContexts.ResourceStrings.cs(),
			NullString = string.Empty,
			DefaultString = string.Empty,
			RequiredValue = false
		};
		this.Bw().Add(resourceType);
		this.Bw().Add(resourceObject);
		this.Bw().Add(newWorkScheduleName);
	}

	public override App.Model.ObjectInstance CreateInstance(string name)
	{
		return new SetWorkScheduleInstance(name, base.HXo);
	}
}

internal class SetWorkScheduleInstance : App.Facility.DefinitionBase<SetWorkScheduleStep>
{
	private App.Storage.EnumPropertyItem resourceTypeProperty;
	private App.Elements.ObjectReferenceProperty resourceObjectProperty;
	private App.Tables.PropertyAccessor newWorkScheduleNameProperty;

	public SetWorkScheduleInstance(string name, AgentStatistics.ModelContext context)
		: base(name, context)
	{
	}

	protected override void BindToPropertyInstances()
	{
		resourceTypeProperty = propertyGroup.A((App.Model.PropertyInstance y) => y.Name == "ResourceType", App.Bindings.RuleOrigin.Cod) as App.Storage.EnumPropertyItem;
		resourceObjectProperty = propertyGroup.A((App.Model.PropertyInstance y) => y.Name == "ResourceObject", App.Bindings.RuleOrigin.Cod) as App.Elements.ObjectReferenceProperty;
		// The as casts leave a field null when no property of that name exists or it has another
		// type.
		newWorkScheduleNameProperty = propertyGroup.A((App.Model.PropertyInstance y) => y.Name == "NewWorkScheduleName", App.Bindings.RuleOrigin.Cod) as App.Tables.PropertyAccessor;
		base.BindToPropertyInstances();
	}

	public App.Storage.EnumPropertyItem ResourceTypeProperty()
	{
		return resourceTypeProperty;
	}

	public App.Elements.ObjectReferenceProperty ResourceObjectProperty()
	{
		return resourceObjectProperty;
	}

	public App.Tables.PropertyAccessor NewWorkScheduleNameProperty()
	{
		return newWorkScheduleNameProperty;
	}

	public override void Execute(App.Tokens.TokenRunSpace token)
	{
		// A resolve result that is null or not an ObjectRunSpace skips the whole update.
		if (App.Bindings.ElementResolver.ResolveObjectFromProperty<App.Facility.ObjectRunSpace>((AutoCompleteProviders.IRunSpaceContext)token, this.ResourceTypeProperty(), (App.Model.PropertyInstance)(object)this.ResourceObjectProperty(), false) is App.Facility.ObjectRunSpace resource)
		{
			// Only resources whose capacity type is Fixed avoid this error report.
			if (resource.GetResourceState().B() != Dorvetec.DorvetecEnums.CapacityType.Fixed)
			{
				App.Bindings.ErrorReporter.Report((AutoCompleteProviders.IRunSpaceContext)token, string.Format(AddInContexts.ResourceStrings.mK(), resource.HierarchicalName));
			}
			// A schedule that is not found stays null and is still passed to the resource state;
			// the trace shows it as "<nothing>".
			App.Experimentation.WorkSchedule schedule = this.NewWorkScheduleNameProperty().FindSchedule(token, token.ParentObjectRunSpace2);
			if (token.TraceFlag)
			{
				string format = AddInContexts.ResourceStrings.aUB();
				string scheduleName = schedule?.GetName();
				if (scheduleName == null)
				{
					scheduleName = "<nothing>";
				}
				string message = string.Format(format, scheduleName, resource.HierarchicalName);
				token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
			}
			resource.GetResourceState().A(schedule);
		}
		PrimaryExit.A(token, false);
	}
}
