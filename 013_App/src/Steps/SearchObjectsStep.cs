/*
 * Sets up and runs a step that searches a collection for a token. BindToPropertyInstances looks up
 * each configured property by name in the definition's property group and stores it in a field.
 * Execute then passes all of these to a CollectionSearch taken from the run-space context's
 * SeizeRequestPool and applies its results. It may send tokens the search created out the
 * alternate exit, then returns the search to the pool and moves the original token on through the
 * primary exit. DoVersionUpgrade, GetPropertyForLoad and LoadOldDefaultValuesForLoadFrom adjust
 * property names and values when loading files whose FileVersion is below given thresholds. All of
 * these methods dereference the bound fields, so they rely on binding having run first.
 */
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using ListProperty = App.Definitions.ListProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Diagnostics.Contracts;

namespace Steps
{
	/// <summary>
	/// Each public property wraps a private field with a private setter, so within this class only
	/// BindToPropertyInstances assigns them.
	/// </summary>
	internal class SearchObjectsStep : DefinitionBase<SearchStep>
	{

#region " Properties "

		/// <summary>
		/// These fields stay null until BindToPropertyInstances runs. They also stay null if a
		/// lookup finds no property or finds one of another type, because each assignment uses an
		/// as cast.
		/// </summary>
		private EntityTypeProperty entityType;

		public EntityTypeProperty EntityType
		{
			get => this.entityType;
			private set => this.entityType = value;
		}

		private EnumPropertyItem searchType;

		public EnumPropertyItem SearchType
		{
			get => this.searchType;
			private set => this.searchType = value;
		}

		private ExpressionProperty matchCondition;

		public ExpressionProperty MatchCondition
		{
			get => this.matchCondition;
			private set => this.matchCondition = value;
		}

		private ExpressionProperty searchExpression;

		public ExpressionProperty SearchExpression
		{
			get => this.searchExpression;
			private set => this.searchExpression = value;
		}

		private StateReference saveSearchExpressionSum;

		public StateReference SaveSearchExpressionSum
		{
			get => this.saveSearchExpressionSum;
			private set => this.saveSearchExpressionSum = value;
		}

		private StateReference saveIndexFound;

		public StateReference SaveIndexFound
		{
			get => this.saveIndexFound;
			private set => this.saveIndexFound = value;
		}

		private StateReference saveNumberFound;

		public StateReference SaveNumberFound
		{
			get => this.saveNumberFound;
			private set => this.saveNumberFound = value;
		}

		private EnumPropertyItem searchRelatedRowsOnly;

		public EnumPropertyItem SearchRelatedRowsOnly
		{
			get => this.searchRelatedRowsOnly;
			private set => this.searchRelatedRowsOnly = value;
		}

		private EnumPropertyItem ownerType;

		public EnumPropertyItem OwnerType
		{
			get => this.ownerType;
			private set => this.ownerType = value;
		}

		private ObjectReferenceProperty ownerObject;

		public ObjectReferenceProperty OwnerObject
		{
			get => this.ownerObject;
			private set => this.ownerObject = value;
		}

		private DocumentView nodeListName;

		public DocumentView NodeListName
		{
			get => this.nodeListName;
			private set => this.nodeListName = value;
		}

		private ListProperty transporterListName;

		public ListProperty TransporterListName
		{
			get => this.transporterListName;
			private set => this.transporterListName = value;
		}

		private NodeNameProperty nodeName;

		public NodeNameProperty NodeName
		{
			get => this.nodeName;
			private set => this.nodeName = value;
		}

		private ObjectReferenceProperty networkName;

		public ObjectReferenceProperty NetworkName
		{
			get => this.networkName;
			private set => this.networkName = value;
		}

		private EnumPropertyItem resourceType;

		public EnumPropertyItem ResourceType
		{
			get => this.resourceType;
			private set => this.resourceType = value;
		}

		private ObjectReferenceProperty resourceObject;

		public ObjectReferenceProperty ResourceObject
		{
			get => this.resourceObject;
			private set => this.resourceObject = value;
		}

		private ObjectNameProperty objectInstanceName;

		public ObjectNameProperty ObjectInstanceName
		{
			get => this.objectInstanceName;
			private set => this.objectInstanceName = value;
		}

		private EnumPropertyItem collectionType;

		public EnumPropertyItem CollectionType
		{
			get => this.collectionType;
			private set => this.collectionType = value;
		}

		private ViewBinding objectListName;

		public ViewBinding ObjectListName
		{
			get => this.objectListName;
			private set => this.objectListName = value;
		}

		private StateReference queueStateName;

		public StateReference QueueStateName
		{
			get => this.queueStateName;
			private set => this.queueStateName = value;
		}
		private CellReferenceEvaluator tableName;

		public CellReferenceEvaluator TableName
		{
			get => this.tableName;
			private set => this.tableName = value;
		}

		private ExpressionProperty limit;

		public ExpressionProperty Limit
		{
			get => this.limit;
			private set => this.limit = value;
		}

		private ExpressionProperty startingIndex;

		public ExpressionProperty StartingIndex
		{
			get => this.startingIndex;
			private set => this.startingIndex = value;
		}

		private ExpressionProperty endingIndex;

		public ExpressionProperty EndingIndex
		{
			get => this.endingIndex;
			private set => this.endingIndex = value;
		}

		private BooleanProperty copyOverTableRowReferences;

		public BooleanProperty CopyOverTableRowReferences
		{
			get => this.copyOverTableRowReferences;
			private set => this.copyOverTableRowReferences = value;
		}

		private EnumPropertyItem setTableRowConflictResolution;

		public EnumPropertyItem SetTableRowConflictResolution
		{
			get => this.setTableRowConflictResolution;
			private set => this.setTableRowConflictResolution = value;
		}

		private EnumPropertyItem tokenWaitAction;

		public EnumPropertyItem TokenWaitAction
		{
			get => this.tokenWaitAction;
			private set => this.tokenWaitAction = value;
		}

#endregion

		public SearchObjectsStep(string name, ModelContext context) : base(name, context)
		{
		}

		/// <summary>
		/// Each lookup matches the exact property name with RuleOrigin.Definition and casts with
		/// as, so a missing or differently typed property yields null rather than an exception. The
		/// base binding is called only after this class's fields are set.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			CollectionType = propertyGroup.Find(p => p.Name == "CollectionType", RuleOrigin.Definition) as EnumPropertyItem;
			EntityType = propertyGroup.Find(p => p.Name == "EntityType", RuleOrigin.Definition) as EntityTypeProperty;
			ObjectInstanceName = propertyGroup.Find(p => p.Name == "ObjectInstanceName", RuleOrigin.Definition) as ObjectNameProperty;
			ObjectListName = propertyGroup.Find(p => p.Name == "ObjectListName", RuleOrigin.Definition) as ViewBinding;
			QueueStateName = propertyGroup.Find(p => p.Name == "QueueStateName", RuleOrigin.Definition) as StateReference;
			TableName = propertyGroup.Find(p => p.Name == "TableName", RuleOrigin.Definition) as CellReferenceEvaluator;
			SearchRelatedRowsOnly = propertyGroup.Find(p => p.Name == "SearchRelatedRowsOnly", RuleOrigin.Definition) as EnumPropertyItem;
			OwnerType = propertyGroup.Find(p => p.Name == "OwnerType", RuleOrigin.Definition) as EnumPropertyItem;
			OwnerObject = propertyGroup.Find(p => p.Name == "OwnerObject", RuleOrigin.Definition) as ObjectReferenceProperty;
			NodeListName = propertyGroup.Find(p => p.Name == "NodeListName", RuleOrigin.Definition) as DocumentView;
			TransporterListName = propertyGroup.Find(p => p.Name == "TransporterListName", RuleOrigin.Definition) as ListProperty;
			NodeName = propertyGroup.Find(p => p.Name == "NodeName", RuleOrigin.Definition) as NodeNameProperty;
			NetworkName = propertyGroup.Find(p => p.Name == "NetworkName", RuleOrigin.Definition) as ObjectReferenceProperty;
			ResourceType = propertyGroup.Find(p => p.Name == "ResourceType", RuleOrigin.Definition) as EnumPropertyItem;
			ResourceObject = propertyGroup.Find(p => p.Name == "ResourceObject", RuleOrigin.Definition) as ObjectReferenceProperty;
			SearchType = propertyGroup.Find(p => p.Name == "SearchType", RuleOrigin.Definition) as EnumPropertyItem;
			MatchCondition = propertyGroup.Find(p => p.Name == "MatchCondition", RuleOrigin.Definition) as ExpressionProperty;
			SearchExpression = propertyGroup.Find(p => p.Name == "SearchExpression", RuleOrigin.Definition) as ExpressionProperty;
			SaveSearchExpressionSum = propertyGroup.Find(p => p.Name == "SaveSearchExpressionSum", RuleOrigin.Definition) as StateReference;
			Limit = propertyGroup.Find(p => p.Name == "Limit", RuleOrigin.Definition) as ExpressionProperty;
			StartingIndex = propertyGroup.Find(p => p.Name == "StartingIndex", RuleOrigin.Definition) as ExpressionProperty;
			EndingIndex = propertyGroup.Find(p => p.Name == "EndingIndex", RuleOrigin.Definition) as ExpressionProperty;
			SaveIndexFound = propertyGroup.Find(p => p.Name == "SaveIndexFound", RuleOrigin.Definition) as StateReference;
			SaveNumberFound = propertyGroup.Find(p => p.Name == "SaveNumberFound", RuleOrigin.Definition) as StateReference;
			CopyOverTableRowReferences = propertyGroup.Find(p => p.Name == "CopyOverTableRowReferences", RuleOrigin.Definition) as BooleanProperty;
			SetTableRowConflictResolution = propertyGroup.Find(p => p.Name == "SetTableRowConflictResolution", RuleOrigin.Definition) as EnumPropertyItem;
			TokenWaitAction = propertyGroup.Find(p => p.Name == "TokenWaitAction", RuleOrigin.Definition) as EnumPropertyItem;
			base.BindToPropertyInstances();
		}

		public override void Execute(TokenRunSpace token)
		{
			// The token must be an ElementRunSpace, or this cast throws InvalidCastException
			// before any search happens.
			SeizeRequestPool pool = ((ElementRunSpace)token).GetRunSpaceContext().GetSeizeRequestPool();
			// Acquire receives every configured property in a fixed order. The pooled search
			// object is handed back with Release after its created tokens have been read.
			CollectionSearch search = pool.Acquire(token, CollectionType, SearchType, MatchCondition, SearchExpression, SaveSearchExpressionSum, StartingIndex, EndingIndex, Limit, SaveIndexFound, SaveNumberFound, CopyOverTableRowReferences, EntityType, ObjectInstanceName, ObjectListName, OwnerType, OwnerObject, QueueStateName, TableName, SearchRelatedRowsOnly, SetTableRowConflictResolution, NodeListName, TransporterListName, NodeName, NetworkName, ResourceType, ResourceObject);
			// When Perform reports failure, the token leaves by the primary exit at once. Results
			// are not applied and no created tokens are sent.
			if (!search.Perform())
			{
				PrimaryExit.Transfer(token, false);
				return;
			}
			// Results are applied whether or not the alternate exit is connected; only the sending
			// of created tokens depends on the connection.
			search.ApplyResults();
			// Created tokens are transferred only when the alternate exit is connected; otherwise
			// none are sent and only the original token moves on.
			if (AlternateExit.IsConnected())
			{
				// The wait action is evaluated on each execution against the token and its parent
				// object, so it can differ between tokens. A value other than 0, 1 or 2 matches no
				// case and sends no tokens.
				var waitAction = (Dorvetec.DorvetecEnums.SearchTokenWaitAction)TokenWaitAction.GetEnumValue((IRunSpaceContext)token, token.ParentObjectRunSpace2);
				switch (waitAction)
				{
					// Case 0 transfers every created token without the extra argument. It writes
					// one trace line per token, naming the token and its search item, when the
					// original token's TraceFlag is set.
					case (Dorvetec.DorvetecEnums.SearchTokenWaitAction)0:
						for (int i = 0; i < search.GetTokenCount(); i++)
						{
							TokenRunSpace createdToken = search.GetToken(i);
							if (token.TraceFlag)
							{
								string message = string.Format(ResourceStrings.SearchCreatedTokenTrace, createdToken.HierarchicalName, search.GetItemDescription(i));
								token.traceMethod(token, ExperimentPhase.Member0, message);
							}
							AlternateExit.Transfer(createdToken);
						}
						break;
					// Case 1 re-reads the context on every iteration and stops sending once the
					// context exists but is no longer running. For example, with 5 created tokens
					// and the run stopping after the second transfer, tokens 3 to 5 are never
					// sent.
					case (Dorvetec.DorvetecEnums.SearchTokenWaitAction)1:
						for (int i = 0; i < search.GetTokenCount(); i++)
						{
							var context = ((ElementRunSpace)token).GetRunSpaceContext();
							if (context != null && !context.IsRunning())
							{
								// This break leaves only the for loop; the switch then ends, and
								// the search is still released.
								break;
							}
							TokenRunSpace createdToken = search.GetToken(i);
							AlternateExit.Transfer(createdToken, true);
						}
						break;
					// Case 2 stops under the same condition as case 1. It also subscribes the
					// original token to each created token before transferring it.
					case (Dorvetec.DorvetecEnums.SearchTokenWaitAction)2:
						for (int i = 0; i < search.GetTokenCount(); i++)
						{
							var context = ((ElementRunSpace)token).GetRunSpaceContext();
							if (context != null && !context.IsRunning())
							{
								break;
							}
							TokenRunSpace createdToken = search.GetToken(i);
							token.Subscribe(createdToken, null);
							AlternateExit.Transfer(createdToken, true);
						}
						break;
				}
			}
			// GetToken reads from the search object, so the search must stay out of the pool until
			// every loop above has finished.
			pool.Release(search);
			// On the success path, the original token always continues through the primary exit,
			// whether or not created tokens were sent.
			PrimaryExit.Transfer(token, false);
		}

		/// <summary>
		/// The checks run in ascending threshold order and are independent, so a file below version
		/// 18 can receive all three rewrites. The base upgrade runs after this class's changes.
		/// </summary>
		public override void DoVersionUpgrade(LoadContext context)
		{
			if (context.FileVersion < 18)
			{
				// Both old collection names map to SearchCollectionType value 6. They differ only
				// in the OwnerType value written: 1 for the associated-object name and 0 for the
				// parent-object name.
				if (string.Equals(CollectionType.RawValue, "ObjectsSeizedByAssociatedObject", StringComparison.OrdinalIgnoreCase))
				{
					CollectionType.Value = ((Dorvetec.DorvetecEnums.SearchCollectionType)6).ToString();
					OwnerType.Value = ((Dorvetec.DorvetecEnums.OwnerType)1).ToString();
				}
				else if (string.Equals(CollectionType.RawValue, "ObjectsSeizedByParentObject", StringComparison.OrdinalIgnoreCase))
				{
					CollectionType.Value = ((Dorvetec.DorvetecEnums.SearchCollectionType)6).ToString();
					OwnerType.Value = ((Dorvetec.DorvetecEnums.OwnerType)0).ToString();
				}
			}
			if (context.FileVersion < 68)
			{
				// Only maximize and minimize searches from such files have StartingIndex cleared;
				// other search types keep their loaded index.
				if (string.Equals(SearchType.RawValue, "MaximizeExpression", StringComparison.OrdinalIgnoreCase) || string.Equals(SearchType.RawValue, "MinimizeExpression", StringComparison.OrdinalIgnoreCase))
				{
					StartingIndex.Value = string.Empty;
				}
			}
			// Only TableRows collections from files below version 169 have
			// CopyOverTableRowReferences forced to False; other collection types keep their loaded
			// value.
			if (context.FileVersion < 169 && string.Equals(CollectionType.RawValue, "TableRows", StringComparison.OrdinalIgnoreCase))
			{
				CopyOverTableRowReferences.Value = "False";
			}
			base.DoVersionUpgrade(context);
		}

		/// <summary>
		/// Maps property names found in older files onto current properties, and each mapping
		/// applies only below its own version threshold. For example, "Owner" in a version 41 file
		/// loads into OwnerType, while in a version 42 file it falls through to the base lookup.
		/// Names are compared with NameComparer rather than plain string equality.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
		{
			if (context.FileVersion < 42 && NameComparer.AreEqual(name, "Owner"))
			{
				return OwnerType;
			}
			if (context.FileVersion < 78 && NameComparer.AreEqual(name, "ReturnValue"))
			{
				return SearchExpression;
			}
			if (context.FileVersion < 102 && NameComparer.AreEqual(name, "PopulationName"))
			{
				return EntityType;
			}
			if (context.FileVersion < 205 && NameComparer.AreEqual(name, "CopyTokenTableRowReferences"))
			{
				return CopyOverTableRowReferences;
			}
			return base.GetPropertyForLoad(name, context);
		}

		/// <summary>
		/// Each threshold is checked independently. A version 60 file gets all three assignments,
		/// while a version 180 file gets only the SetTableRowConflictResolution value 0, because
		/// 180 is below 205 but not below 170 or 69.
		/// </summary>
		public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
		{
			if (context.FileVersion < 69)
			{
				// Files below version 69 take SearchCollectionType value 12 as the collection
				// type.
				CollectionType.Value = ((Dorvetec.DorvetecEnums.SearchCollectionType)12).ToString();
			}
			if (context.FileVersion < 170)
			{
				// Files below version 170 take SearchType value 4 as the search type.
				SearchType.Value = ((Dorvetec.DorvetecEnums.SearchType)4).ToString();
			}
			if (context.FileVersion < 205)
			{
				SetTableRowConflictResolution.Value = ((Dorvetec.DorvetecEnums.SetTableRowConflictResolution)0).ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(context);
		}
	}
}
