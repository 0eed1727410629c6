/*
 * Runs an unpark step: it resolves the target entity, reports an error when the entity is not
 * parked or its location state is nonzero, then hands the entity and token to the entity's
 * outgoing node. Three property items are bound by name in BindToPropertyInstances and read in
 * Execute, and load hooks map older names and defaults onto them. When no entity resolves, the
 * token leaves through the primary exit with false.
 */
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tokens;
using AddInContexts;
using AgentStatistics;
using Csv;
using Dorvetec.DorvetecEnums;
using WorkDays;
using AutoCompleteProviders;
namespace Steps
{
	internal class UnParkInstance : DefinitionBase<UnParkStep>
	{
		private EnumPropertyItem entityType;
		private ObjectReferenceProperty entityObject;
		private EnumPropertyItem tokenWaitAction;
		public UnParkInstance(string name, ModelContext context) : base(name, context)
		{
		}
		protected override void BindToPropertyInstances()
		{
			this.entityType = propertyGroup.A(p => p.Name == "EntityType", RuleOrigin.Cod) as EnumPropertyItem;
			this.entityObject = propertyGroup.A(p => p.Name == "EntityObject", RuleOrigin.Cod) as ObjectReferenceProperty;
			this.tokenWaitAction = propertyGroup.A(p => p.Name == "TokenWaitAction", RuleOrigin.Cod) as EnumPropertyItem;
			base.BindToPropertyInstances();
		}
		public EnumPropertyItem GetEntityType()
		{
			return this.entityType;
		}
		public ObjectReferenceProperty GetEntityObject()
		{
			return this.entityObject;
		}
		public EnumPropertyItem GetTokenWaitAction()
		{
			return this.tokenWaitAction;
		}
		/// <summary>
		/// UnParkType (when context.L() is below 25) and ObjectType (when it is below 78) both load
		/// into EntityType; any other name goes to the base.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
		{
			if (context.L() < 25 && NameComparer.a(name, "UnParkType"))
			{
				return this.GetEntityType();
			}
			if (context.L() < 78 && NameComparer.a(name, "ObjectType"))
			{
				return this.GetEntityType();
			}
			return base.GetPropertyForLoad(name, context);
		}
		public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
		{
			// Older content gets the name of the TransferTokenWaitAction value 1, while new
			// definitions default to value 2.
			if (context.L() < 28)
			{
				this.GetTokenWaitAction().HXJ = ((TransferTokenWaitAction)1).ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(context);
		}
		public override void Execute(TokenRunSpace token)
		{
			TravelingEntity entity = ElementResolver.ResolveElementFromObject<TravelingEntity>((IRunSpaceContext)token, this.GetEntityType(), (PropertyInstance)this.GetEntityObject(), false, false);
			if (entity != null)
			{
				if (!entity.IsParked())
				{
					ErrorReporter.Report((IRunSpaceContext)token, string.Format(ResourceStrings.Nl(), entity.HierarchicalName));
				}
				else if ((int)entity.LocationState() != 0)
				{
					ErrorReporter.Report((IRunSpaceContext)token, string.Format(ResourceStrings.NM(), entity.HierarchicalName, entity.LocationState()));
				}
				// A true result ends execution here without any exit call for this token.
				if (entity.OutgoingNode.EnqueueEntity(token))
				{
					return;
				}
				entity.EnqueueEntity(token);
				entity.CurrentStation().b(entity);
				// Value 1 passes the entity's run space context to the primary exit and value 2
				// passes its hierarchical display name; any other value calls no exit before the
				// outgoing node receives the entity and token.
				TransferTokenWaitAction transferTokenWaitAction = (TransferTokenWaitAction)this.GetTokenWaitAction().GetEnumValue((IRunSpaceContext)token, token.ParentObjectRunSpace2);
				if (transferTokenWaitAction == (TransferTokenWaitAction)1)
				{
					this.PrimaryExit.A(token, entity.GetRunSpaceContext());
				}
				else if (transferTokenWaitAction == (TransferTokenWaitAction)2)
				{
					this.PrimaryExit.A(token, entity.GetHierarchicalDisplayName());
				}
				entity.OutgoingNode.A(entity, token);
				return;
			}
			this.PrimaryExit.A(token, false);
		}
	}
}
