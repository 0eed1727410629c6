/*
 * Defines simulation process steps in pairs. Each definition class declares named properties and
 * exits in its constructor, and its CreateInstance builds an instance class. That instance selects
 * the same property names in BindToPropertyInstances before calling base binding. At run time each
 * Execute evaluates its bound properties against the token and its ParentObjectRunSpace2, then
 * acts: it logs a constraint interval, traces, warns or raises an error, or queues an entity at a
 * transfer node. It then sends the token through PrimaryExit or AlternateExit.
 * GetStaticExitRoutingFor picks a route without executing the step and falls back to the base
 * class when no shortcut applies or a check throws.
 */
using System;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using GalteZa;

using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Engine;
using StepDefinitions;
using Steps;


namespace ProcessSteps
{
	/// <summary>
	/// Run-time instance that opens or closes a named constraint interval between a travelling
	/// entity and the element constraining it.
	/// </summary>
	internal class NotifyConstraintStepInstance : DefinitionBase<NotifyConstraintStep>
	{
		public NotifyConstraintStepInstance(string uniqueId, ModelContext prc) : base(uniqueId, prc)
		{
		}

		protected override void BindToPropertyInstances()
		{
			// Each property is selected by a predicate on its Name, so these five strings must
			// match the names the step definition declares; the as casts give null if a found
			// property has another type.
			NotificationType = propertyGroup.A(p => p.Name == "NotificationType", RuleOrigin.Cod) as EnumPropertyItem;
			ConstraintType = propertyGroup.A(p => p.Name == "ConstraintType", RuleOrigin.Cod) as ExpressionProperty;
			ConstrainingObject = propertyGroup.A(p => p.Name == "ConstrainingObjectOrElement", RuleOrigin.Cod) as ObjectReferenceProperty;
			EntityType = propertyGroup.A(p => p.Name == "EntityType", RuleOrigin.Cod) as EnumPropertyItem;
			EntityObject = propertyGroup.A(p => p.Name == "EntityObject", RuleOrigin.Cod) as ObjectNameProperty;

			base.BindToPropertyInstances();
		}

		// Notification Type Property Instance
		/// <summary>
		/// Provides property value binding for the 'NotificationType' step property, which tells whether the start or the end of a constraint is signaled.
		/// </summary>
		public EnumPropertyItem NotificationType { get; private set; }

		// Notification Constraint Type
		/// <summary>
		/// Provides property value binding for the 'ConstraintType' step property, which names the kind of constraint being signaled.
		/// </summary>
		public ExpressionProperty ConstraintType { get; private set; }

		// Constraining Object Or Element
		/// <summary>
		/// Provides property value binding for the 'ConstrainingObjectOrElement' step property, which is the resource, component, etc. that is constraining the movement or processing of the entity.
		/// </summary>
		public ObjectReferenceProperty ConstrainingObject { get; private set; }

		/// <summary>
		/// Provides property value binding for the 'EntityType' step property.
		/// </summary>
		public EnumPropertyItem EntityType { get; private set; }

		/// <summary>
		/// Provides property value binding for the 'EntityObject' step property.
		/// </summary>
		public ObjectNameProperty EntityObject { get; private set; }

		/// <summary>
		/// Executes the Step.
		/// </summary>
		/// <param name="token">The <see cref="TokenRunSpace" /> containing the data for this execution of the step.</param>
		public override void Execute(TokenRunSpace token)
		{
			// Both resolutions pass false for both flags; if either yields null, or the
			// ConstraintType text is null or empty, nothing is logged and only the primary exit at
			// the end is taken.
			TravelingEntity entity = ElementResolver.ResolveElementFromObject<TravelingEntity>((IRunSpaceContext)token, EntityType, EntityObject, false, false);
			ElementRunSpace constrainingElement = ElementResolver.ResolveSpecificElement<ElementRunSpace>((IRunSpaceContext)token, ConstrainingObject, false, false);
			string text = (string)this.ConstraintType.F(token, token.ParentObjectRunSpace2);
			if (entity != null && constrainingElement != null && !string.IsNullOrEmpty(text))
			{
				// Any notification value other than StartConstraint is treated as an end notification.
				if ((NotifyConstraintType)NotificationType.A((IRunSpaceContext)token, token.ParentObjectRunSpace2) == NotifyConstraintType.StartConstraint)
				{
					// Trace text is formatted only when tracing is on, with constraint name,
					// constraining element name and entity name as the three arguments.
					if (token.TraceFlag)
					{
						string traceLine = string.Format(ResourceStrings.aSG(), text, constrainingElement.HierarchicalName, entity.HierarchicalName);
						token.traceMethod(token, ExperimentPhase.Member0, traceLine);
					}
					// The start passes token.GetEntity()?.C() as a fourth value, or 0 when the
					// token has no entity; a false return becomes a runtime warning, not an error,
					// so the token still moves on.
					if (!((ElementRunSpace)token).GetRunSpaceContext().BeginStateInterval(entity, constrainingElement, text, token.GetEntity()?.C() ?? 0))
					{
						token.runtimeWarningHandler(token.ParentObjectRunSpace2, new RuntimeWarning("Warning_NotifyConstraintStep_UnableToLogConstraintStart"), token, ResourceStrings.aYV(), string.Format(ResourceStrings.aYu(), text, constrainingElement.HierarchicalName, entity.HierarchicalName), null);
					}
				}
				else
				{
					if (token.TraceFlag)
					{
						string traceLine = string.Format(ResourceStrings.aSf(), text, constrainingElement.HierarchicalName, entity.HierarchicalName);
						token.traceMethod(token, ExperimentPhase.Member0, traceLine);
					}
					// EndStateInterval takes no fourth value; a false return is likewise reported
					// as a warning, under its own warning id.
					if (!((ElementRunSpace)token).GetRunSpaceContext().EndStateInterval(entity, constrainingElement, text))
					{
						token.runtimeWarningHandler(token.ParentObjectRunSpace2, new RuntimeWarning("Warning_NotifyConstraintStep_UnableToLogConstraintEnd"), token, ResourceStrings.aYU(), string.Format(ResourceStrings.aYt(), text, constrainingElement.HierarchicalName, entity.HierarchicalName), null);
					}
				}
			}
			// Reached on every path, including when the entity, element or constraint text did not
			// resolve.
			PrimaryExit.A(token, false);
		}

		protected internal override ExitRouting GetStaticExitRoutingFor(ObjectRunSpace runSpace)
		{
			try
			{
				// Without a usage log in the run-space context the step can be routed straight to
				// the main exit.
				if (!((ElementRunSpace)runSpace).GetRunSpaceContext().HasUsageLog())
				{
					return ExitRouting.MainExit;
				}

				// The same shortcut applies when the check on ConstraintType or the check on
				// ConstrainingObject returns true.
				if (ConstraintType.A(runSpace) || ConstrainingObject.A(runSpace))
				{
					return ExitRouting.MainExit;
				}
			}
			catch
			{
				// Errors fall back to the default routing.
			}

			return base.GetStaticExitRoutingFor(runSpace);
		}
	}

	/// <summary>
	/// Definition of the Notify step, which declares four properties and creates NotifyStepInstance
	/// objects.
	/// </summary>
	[StepCategory("Regular")]
	internal class NotifyStep : TypedStep<NotifyStep>
	{
		public NotifyStep(ModelContext prc) : base("Notify", prc)
		{
			this.n(ResourceStrings.aLW());

			// The notification type defaults to Trace, so a newly placed step traces until
			// changed.
			EnumPropertyDefinition notifyConstraintTypeProp = new("NotificationType", typeof(NotificationType));
			notifyConstraintTypeProp.Description = ResourceStrings.Ye();
			notifyConstraintTypeProp.DisplayName = ResourceStrings.YF();
			notifyConstraintTypeProp.DefaultString = NotificationType.Trace.ToString();
			notifyConstraintTypeProp.CategoryName = ResourceStrings.cs();

			// Heading and content are optional string expressions with empty defaults; Execute
			// keeps only string results and treats anything else as null.
			ExpressionPropertyDefinition constrainingObjectOrElementProp = new("MessageHeading");
			constrainingObjectOrElementProp.Description = ResourceStrings.Yd();
			constrainingObjectOrElementProp.DisplayName = ResourceStrings.YE();
			constrainingObjectOrElementProp.duY = DataFormat.String;
			constrainingObjectOrElementProp.DefaultString = string.Empty;
			constrainingObjectOrElementProp.RequiredValue = false;
			constrainingObjectOrElementProp.CategoryName = ResourceStrings.cs();

			ExpressionPropertyDefinition notifyGroupNamespace = new("MessageContent");
			notifyGroupNamespace.Description = ResourceStrings.Yc();
			notifyGroupNamespace.DisplayName = ResourceStrings.YD();
			notifyGroupNamespace.duY = DataFormat.String;
			notifyGroupNamespace.DefaultString = string.Empty;
			notifyGroupNamespace.RequiredValue = false;
			notifyGroupNamespace.CategoryName = ResourceStrings.cs();

			// The condition is optional with an empty default and is placed in the cP category,
			// while the other three properties use cs.
			ExpressionPropertyDefinition notifyGroupNameProp = new("NotifyCondition");
			notifyGroupNameProp.Description = ResourceStrings.Yf();
			notifyGroupNameProp.DisplayName = ResourceStrings.YG();
			notifyGroupNameProp.RequiredValue = false;
			notifyGroupNameProp.DefaultString = string.Empty;
			notifyGroupNameProp.CategoryName = ResourceStrings.cP();


			// The four definitions are added in this order to the collection from Bw().
			Bw().Add(notifyConstraintTypeProp);
			Bw().Add(constrainingObjectOrElementProp);
			Bw().Add(notifyGroupNamespace);
			Bw().Add(notifyGroupNameProp);
		}

		public override ObjectInstance CreateInstance(string UniqueId)
		{
			// HXo is passed as the new instance's model context.
			return new NotifyStepInstance(UniqueId, HXo);
		}
	}

	internal class NotifyStepInstance : DefinitionBase<NotifyStep>
	{
		private EnumPropertyItem notificationTypeProp;
		private ExpressionProperty messageHeadingProp;
		private ExpressionProperty messageContentProp;
		private ExpressionProperty notifyConditionProp;

		public NotifyStepInstance(string uniqueId, ModelContext prc) : base(uniqueId, prc)
		{
		}

		/// <summary>
		/// Overrides the base default so this step's trace level is Always.
		/// </summary>
		protected override StepTraceLevel DefaultStepTraceLevel
		{
			get
			{
				return StepTraceLevel.Always;
			}
		}

		protected override void BindToPropertyInstances()
		{
			// Uses the same four names the NotifyStep constructor declares; Execute dereferences
			// these fields without null checks.
			this.notificationTypeProp = propertyGroup.A(p => p.Name == "NotificationType", RuleOrigin.Cod) as EnumPropertyItem;

			//message properties
			this.messageHeadingProp = propertyGroup.A(p => p.Name == "MessageHeading", RuleOrigin.Cod) as ExpressionProperty;
			this.messageContentProp = propertyGroup.A(p => p.Name == "MessageContent", RuleOrigin.Cod) as ExpressionProperty;

			//notify condition data property
			this.notifyConditionProp = propertyGroup.A(p => p.Name == "NotifyCondition", RuleOrigin.Cod) as ExpressionProperty;

			base.BindToPropertyInstances();
		}

		/// <summary>
		/// Binds the Data Property 'Notification Type'
		/// </summary>
		public EnumPropertyItem NotificationType => notificationTypeProp;

		/// <summary>
		/// Binds the Data Property 'Message Heading'
		/// </summary>
		public ExpressionProperty MessageHeading => messageHeadingProp;

		/// <summary>
		/// Binds the Data Property 'Message Content'
		/// </summary>
		public ExpressionProperty MessageContent => messageContentProp;

		/// <summary>
		/// Binds the Data Property 'Notify Condition'
		/// </summary>
		public ExpressionProperty NotifyCondition => notifyConditionProp;

		public override void Execute(TokenRunSpace token)
		{
			// The message is sent when the first NotifyCondition evaluation equals 0, or when the
			// second, taken as a double, is positive. For example, a result of 0.5 passes and -1
			// does not. Otherwise the code goes straight to the primary exit.
			if (this.notifyConditionProp.A((IRunSpaceContext)token, token.ParentObjectRunSpace2) == 0 || (double)this.notifyConditionProp.A((IRunSpaceContext)token, token.ParentObjectRunSpace2, true) > 0)
			{
				// The value is cast to the library enum Dorvetec.DorvetecEnums.NotificationType,
				// which is not the NotificationType property declared on this class.
				Dorvetec.DorvetecEnums.NotificationType notificationType = (Dorvetec.DorvetecEnums.NotificationType)this.notificationTypeProp.A((IRunSpaceContext)token, token.ParentObjectRunSpace2);

				ExpressionValue value = (ExpressionValue)this.messageHeadingProp.A((IRunSpaceContext)token, token.ParentObjectRunSpace2, true);
				// A numeric or other non-string result makes the heading null; this later skips
				// its trace line and leaves it out of error text.
				string messageHeading = value.ResultType == ExpressionResultType.String ? value.GetString() : null;

				value = (ExpressionValue)this.messageContentProp.A((IRunSpaceContext)token, token.ParentObjectRunSpace2, true);
				string messageContent = value.ResultType == ExpressionResultType.String ? value.GetString() : null;

				switch (notificationType)
				{
					case Dorvetec.DorvetecEnums.NotificationType.Trace:
						// Trace notifications do nothing unless tracing is on; heading and content
						// go out as separate trace lines, and an empty part is skipped.
						if (token.TraceFlag)
						{
							if (!string.IsNullOrEmpty(messageHeading))
							{
								token.traceMethod(token, ExperimentPhase.Member0, messageHeading);
							}
							if (!string.IsNullOrEmpty(messageContent))
							{
								token.traceMethod(token, ExperimentPhase.Member0, messageContent);
							}
						}
						break;
					case Dorvetec.DorvetecEnums.NotificationType.Warning:
						{
							// The warning id joins the process flow's hierarchical name and this
							// step's instance name; a flow Main with instance Notify1 gives
							// Main.Notify1, one id per step instance.
							RuntimeWarning warningID = new(token.GetProcessFlow().HierarchicalName + "." + InstanceName);
							token.runtimeWarningHandler(token.ParentObjectRunSpace2, warningID, token, messageHeading, messageContent, null);
						}
						break;
					case Dorvetec.DorvetecEnums.NotificationType.Error:
						string runtimeErrorMessage = messageHeading;
						// A blank line separates the parts only when both are present. Heading
						// "Stock low" with content "Bin 3" gives "Stock low", two newlines, then
						// "Bin 3". A null heading leaves the content alone, and two nulls
						// concatenate to an empty string.
						if (!string.IsNullOrEmpty(messageHeading) && !string.IsNullOrEmpty(messageContent))
						{
							runtimeErrorMessage = runtimeErrorMessage + Environment.NewLine + Environment.NewLine;
						}
						runtimeErrorMessage = runtimeErrorMessage + messageContent;
						// The error is raised with the token's step definition as the object
						// instance.
						token.runtimeErrorHandler((IRunSpaceContext)token, (ObjectInstance)token.Definition, null, runtimeErrorMessage, null);
						break;
				}

			}
			// Taken whether or not the condition passed, and for any notification value, including
			// ones the switch does not list.
			PrimaryExit.A(token, false);
		}

		protected internal override ExitRouting GetStaticExitRoutingFor(ObjectRunSpace runSpace)
		{
			try
			{
				// Routing goes to the main exit when the checks on both message properties return
				// true.
				if (MessageHeading.A(runSpace) && MessageContent.A(runSpace))
				{
					return ExitRouting.MainExit;
				}

				// Check the notification type
				string notificationType = NotificationType.e(null, runSpace);

				// A Warning step also routes to the main exit when the context has a model object
				// whose resource state, read as an int, is 0. The model object is fetched twice:
				// once for the null test and once for the state.
				if (NameComparer.A(notificationType, Dorvetec.DorvetecEnums.NotificationType.Warning.ToString()) && ((ElementRunSpace)runSpace).GetRunSpaceContext().GetModelObject() != null && (int)((ElementRunSpace)runSpace).GetRunSpaceContext().GetModelObject().GetResourceState() == 0)
				{
					return ExitRouting.MainExit;
				}

				// Tracing is ignored in experiment mode.
				if (((ElementRunSpace)runSpace).GetRunSpaceContext().SupportsFacilityView() == ExperimentRunner.RunMode.ExperimentMode)
				{
					// In experiment mode a Trace step routes to the main exit; other types fall
					// through.
					if (NameComparer.A(notificationType, Dorvetec.DorvetecEnums.NotificationType.Trace.ToString()))
					{
						return ExitRouting.MainExit;
					}
				}

			}
			catch (DorvetecRuntimeException)
			{
			}

			// Reached when no shortcut matched or a DorvetecRuntimeException was swallowed;
			// exceptions of other types propagate.
			return base.GetStaticExitRoutingFor(runSpace);

		}
	}


	/// <summary>
	/// Definition of the Park step, listed under Entity with UnParkStep.
	/// </summary>
	[StepCategory("Entity", typeof(UnParkStep))]
	internal class ParkStep : TypedStep<ParkStep>
	{
		/// <summary>
		/// The tuple passed to base declares a second exit named Failed with two resource strings,
		/// beside the default exit that is renamed OK below.
		/// </summary>
		public ParkStep(ModelContext prc) : base("Park", prc, new ValueTuple<string, string, string>?(new ValueTuple<string, string, string>("Failed", ResourceStrings.aAN(), ResourceStrings.aAn())))
		{
			this.n(ResourceStrings.aLX());

			// Default Route Definition
			base.ExitPointItem().Name = "OK";
			base.ExitPointItem().Description = ResourceStrings.aAP();
			base.ExitPointItem().DisplayName = ResourceStrings.aAp();

			EnumPropertyDefinition parkTypeDP = new("EntityType", typeof(ParkUnParkType));
			parkTypeDP.DisplayName = ResourceStrings.aAm();
			parkTypeDP.Description = ResourceStrings.aAM();
			// The entity type defaults to AssociatedObject; the EntityObject definition below is
			// linked to this one through HXa.
			parkTypeDP.DefaultString = ParkUnParkType.AssociatedObject.ToString();
			parkTypeDP.CategoryName = ResourceStrings.cP();

			ElementReferenceProperty entityObjectDP = new ElementReferenceProperty("EntityObject");
			entityObjectDP.DisplayName = ResourceStrings.aAl();
			entityObjectDP.Description = ResourceStrings.aAL();
			entityObjectDP.DefaultString = string.Empty;
			entityObjectDP.RequiredValue = false;
			entityObjectDP.CategoryName = ResourceStrings.cP();
			entityObjectDP.HXa = parkTypeDP;
			entityObjectDP.d(2.0);

			// NodeName is optional; when it resolves to nothing, Execute falls back to the
			// entity's outgoing node, then to the facility's first node.
			ContainerElement nodeNameStringDP = new ContainerElement("NodeName");
			nodeNameStringDP.Description = ResourceStrings.aAO();
			nodeNameStringDP.DisplayName = ResourceStrings.aAo();
			nodeNameStringDP.DefaultString = string.Empty;
			nodeNameStringDP.CategoryName = ResourceStrings.cs();
			nodeNameStringDP.RequiredValue = false;

			EnumPropertyDefinition tokenWaitActionDP = new("TokenWaitAction", typeof(TransferTokenWaitAction));
			tokenWaitActionDP.DisplayName = ResourceStrings.aAq();
			tokenWaitActionDP.Description = ResourceStrings.aAQ();
			// Defaults to WaitUntilTransferred; models saved before version 28 instead get
			// WaitUntilTransferring in LoadOldDefaultValuesForLoadFrom.
			tokenWaitActionDP.DefaultString = TransferTokenWaitAction.WaitUntilTransferred.ToString();
			tokenWaitActionDP.A(new bool[]
			{
					false,
					true,
					true
			});
			tokenWaitActionDP.CategoryName = ResourceStrings.cP();


			Bw().Add(parkTypeDP);
			Bw().Add(entityObjectDP);
			Bw().Add(nodeNameStringDP);
			Bw().Add(tokenWaitActionDP);

		}

		public override ObjectInstance CreateInstance(string UniqueId)
		{
			return new ParkStepInstance(UniqueId, HXo);
		}
	}

	internal class ParkStepInstance : DefinitionBase<ParkStep>
	{
		private EnumPropertyItem entityTypeProp;
		private ObjectReferenceProperty entityObjectProp;
		private NodeNameProperty nodeNameProp;
		private EnumPropertyItem tokenWaitActionProp;

		public ParkStepInstance(string uniqueId, ModelContext prc) : base(uniqueId, prc)
		{
		}

		protected override void BindToPropertyInstances()
		{
			// The names bound here match the four properties ParkStep declares.
			this.entityTypeProp = propertyGroup.A(p => p.Name == "EntityType", RuleOrigin.Cod) as EnumPropertyItem;
			this.entityObjectProp = propertyGroup.A(p => p.Name == "EntityObject", RuleOrigin.Cod) as ObjectReferenceProperty;
			this.nodeNameProp = propertyGroup.A(p => p.Name == "NodeName", RuleOrigin.Cod) as NodeNameProperty;
			this.tokenWaitActionProp = propertyGroup.A(p => p.Name == "TokenWaitAction", RuleOrigin.Cod) as EnumPropertyItem;
			base.BindToPropertyInstances();
		}

		/// <summary>
		/// Binds the Data Property 'Entity Type'
		/// </summary>
		public EnumPropertyItem EntityType => entityTypeProp;

		/// <summary>
		/// Binds the Data Property 'Entity Object'
		/// </summary>
		public ObjectReferenceProperty EntityObject => entityObjectProp;

		/// <summary>
		/// Binds the Data Property 'Node Name'
		/// </summary>
		public NodeNameProperty NodeName => nodeNameProp;

		/// <summary>
		/// Binds the Data Property 'Token Wait Action'
		/// </summary>
		public EnumPropertyItem TokenWaitAction => tokenWaitActionProp;

		public override PropertyInstance GetPropertyForLoad(string propertyName, LoadContext saveVersion)
		{
			// Both older property names map to EntityType. A file at version 20 maps ParkType and
			// ObjectType. At version 30 only ObjectType maps, and at 80 neither does, so the name
			// goes to base lookup.
			if (saveVersion.L() < 25 && NameComparer.a(propertyName, "ParkType"))
			{
				return this.EntityType;
			}

			if (saveVersion.L() < 78 && NameComparer.a(propertyName, "ObjectType"))
			{
				return this.EntityType;
			}
			return base.GetPropertyForLoad(propertyName, saveVersion);
		}

		public override void LoadOldDefaultValuesForLoadFrom(LoadContext saveVersion)
		{
			// Only files whose version is below 28 get WaitUntilTransferring set through HXJ,
			// before base handling runs.
			if (saveVersion.L() < 28)
			{
				this.TokenWaitAction.HXJ = TransferTokenWaitAction.WaitUntilTransferring.ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(saveVersion);
		}

		public override void Execute(TokenRunSpace token)
		{
			// A null entity skips all parking and takes the primary exit with false.
			TravelingEntity theThing = ElementResolver.ResolveElementFromObject<TravelingEntity>((IRunSpaceContext)token, this.EntityType, this.EntityObject, false, false);
			if (theThing != null)
			{
				ObjectRunSpace facilityRunSpace = theThing.CurrentFacilityRunSpace;

				// An entity in a batch members queue, on a link or at a link's end is reported;
				// otherwise a nonzero LocationState is reported. Execution continues below after
				// either report.
				if (theThing.CurrentLocationType == EntityLocationType.BatchMembersQueue || theThing.CurrentLocationType == EntityLocationType.Link || theThing.CurrentLocationType == EntityLocationType.EndOfLink)
				{
					ErrorReporter.Report((IRunSpaceContext)token, string.Format(ResourceStrings.lz(), theThing.HierarchicalName, theThing.CurrentLocationDescriptionString));
				}
				else if ((int)theThing.LocationState() != 0)
				{
					ErrorReporter.Report((IRunSpaceContext)token, string.Format(ResourceStrings.lZ(), theThing.HierarchicalName, theThing.LocationState()));
				}

				// Node choice order: resolved NodeName, then the entity's OutgoingNode, then the
				// first entry of the facility's NodeRunSpaces.
				TransferNode transferNode = ElementResolver.ResolveSpecificElement<TransferNode>((IRunSpaceContext)token, this.NodeName, false, false);
				if (transferNode == null)
				{
					if (theThing.OutgoingNode != null)
					{
						transferNode = theThing.OutgoingNode;
					}
					else if (facilityRunSpace.NodeRunSpaces != null && facilityRunSpace.NodeRunSpaces.Length != 0)
					{
						transferNode = facilityRunSpace.NodeRunSpaces[0];
					}
					else
					{
						// With no node available the step traces when enabled, takes AlternateExit
						// and returns without enqueuing the entity.
						if (token.TraceFlag)
						{
							string traceLine = string.Format(ResourceStrings.aSh(), theThing.HierarchicalName);
							token.traceMethod(token, ExperimentPhase.Member0, traceLine);
						}
						AlternateExit.A(token, false);
						return;
					}
				}
				// The entity is enqueued before the exit decision and before the node's
				// IsReportable().A call.
				theThing.EnqueueEntity(token);
				TransferTokenWaitAction transferTokenWaitAction = (TransferTokenWaitAction)this.TokenWaitAction.A((IRunSpaceContext)token, token.ParentObjectRunSpace2);
				// WaitUntilTransferring exits with the entity's run-space context while
				// WaitUntilTransferred exits with its display name; any other wait action takes no
				// primary exit here.
				if (transferTokenWaitAction == TransferTokenWaitAction.WaitUntilTransferring)
				{
					PrimaryExit.A(token, theThing.GetRunSpaceContext());
				}
				else if (transferTokenWaitAction == TransferTokenWaitAction.WaitUntilTransferred)
				{
					PrimaryExit.A(token, theThing.GetHierarchicalDisplayName());
				}
				// Called after any primary exit chosen above, with the entity and the token.
				transferNode.IsReportable().A(theThing, token);
			}
			else
			{
				PrimaryExit.A(token, false);
			}
		}

	}


	/// <summary>
	/// Definition of the Pickup step, listed under Transporter with DropoffStep, with a Failed exit
	/// beside the default exit that is renamed OK.
	/// </summary>
	[StepCategory("Transporter", typeof(DropoffStep))]
	internal class PickupStep : TypedStep<PickupStep>
	{
		public PickupStep(ModelContext prc) : base("Pickup", prc, new ValueTuple<string, string, string>?(new ValueTuple<string, string, string>("Failed", ResourceStrings.aBb(), ResourceStrings.aBC())))
		{
			this.n(ResourceStrings.aLx());

			// Default Route Definition
			base.ExitPointItem().Name = "OK";
			base.ExitPointItem().Description = ResourceStrings.aBe();
			base.ExitPointItem().DisplayName = ResourceStrings.aBF();

			EnumPropertyDefinition transporterTypeDP = new("TransporterType", typeof(PickupDropoffTransporterType));
			transporterTypeDP.DisplayName = ResourceStrings.aBI();
			transporterTypeDP.Description = ResourceStrings.aBh();
			// Transporter type defaults to AssociatedObject and is linked to TransporterObject
			// through HXa, following the same pattern as ParkStep.
			transporterTypeDP.DefaultString = PickupDropoffTransporterType.AssociatedObject.ToString();
			transporterTypeDP.CategoryName = ResourceStrings.cP();

			ElementReferenceProperty transporterObjectDP = new ElementReferenceProperty("TransporterObject");
			transporterObjectDP.DisplayName = ResourceStrings.aBH();
			transporterObjectDP.Description = ResourceStrings.aBg();
			transporterObjectDP.DefaultString = string.Empty;
			transporterObjectDP.RequiredValue = false;
			transporterObjectDP.CategoryName = ResourceStrings.cP();
			transporterObjectDP.HXa = transporterTypeDP;
			transporterObjectDP.d(2.0);

			ContainerElement nodeNameStringDP = new ContainerElement("NodeName");
			nodeNameStringDP.DisplayName = ResourceStrings.aBE();
			nodeNameStringDP.Description = ResourceStrings.aBd();
			nodeNameStringDP.DefaultString = string.Empty;
			nodeNameStringDP.CategoryName = ResourceStrings.cs();
			nodeNameStringDP.RequiredValue = false;

			EnumPropertyDefinition selectionGoalDP = new("SelectionGoal", typeof(TripSelectionGoal));
			selectionGoalDP.Description = ResourceStrings.aBf();
			selectionGoalDP.DisplayName = ResourceStrings.aBG();
			// The selection goal defaults to SmallestDistance.
			selectionGoalDP.DefaultString = TripSelectionGoal.SmallestDistance.ToString();
			selectionGoalDP.CategoryName = ResourceStrings.cs();

			ExpressionPropertyDefinition loadTimeNumericDP = new ExpressionPropertyDefinition("LoadTime");
			loadTimeNumericDP.DisplayName = ResourceStrings.aBD();
			loadTimeNumericDP.Description = ResourceStrings.aBc();
			// LoadTime is an optional expression in time units whose default text is 0.0.
			loadTimeNumericDP.DefaultString = "0.0";
			loadTimeNumericDP.CategoryName = ResourceStrings.cs();
			loadTimeNumericDP.RequiredValue = false;
			loadTimeNumericDP.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
			loadTimeNumericDP.SetInfinityInList(false);


			Bw().Add(transporterTypeDP);
			Bw().Add(transporterObjectDP);
			Bw().Add(nodeNameStringDP);
			Bw().Add(selectionGoalDP);
			Bw().Add(loadTimeNumericDP);

		}

		public override ObjectInstance CreateInstance(string UniqueId)
		{
			// Pickup steps are created as TransporterLoadInstance objects with HXo as their model
			// context.
			return new TransporterLoadInstance(UniqueId, HXo);
		}
	}
}
