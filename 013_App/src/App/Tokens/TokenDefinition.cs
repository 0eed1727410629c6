/*
 * Defines the token element type. Each model context has one shared default definition, fetched
 * through Resolve, and Create makes further definitions tied to a facility model, each with its
 * own Guid. Static functions marked ElementFunction let expressions read a running token: its
 * times, its seized resources and its task. The TaskInfo variants read the same data through the
 * token's entity instead of the token itself. State add, remove and rename notifications keep a
 * lazily built name index current, forward the change to the owning facility when there is one,
 * and run the base handler. The rest covers property grid rows, XML load and save, search and
 * change events.
 */
using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using AutoCompleteProviders;
using Containers;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using ValueProviders;
using StateCollection = App.Model.StateCollection;
using NameIndex = App.Facility.NameRegistry;

namespace App.Tokens
{
   /// <summary>
   /// Marked as just a factory with no element or run-space type; CreateInstance supplies
   /// TokenInstance objects, and the static functions below take a TokenRunSpace.
   /// </summary>
   internal class TokenDefinition : ElementDefinitionBase, IItemDescriptor, IHasListData, IOwnershipCheck, INotifyPropertyChanged, ISearchable
   {
	public override ElementDefinitionBase DefaultDefinition
	{
		// Returns the shared definition for this object's Context rather than this object, so a
		// facility-owned definition reports the context-wide one as its default.
		get { return Resolve( Context ); }
	}

	public static TokenDefinition Resolve( ModelContext context )
	{
		// The definition is stored under ModelContext.ModelKeys.Token, and Factory supplies it
		// when the context has to build one.
		return context.GetOrAdd<TokenDefinition>( ModelContext.ModelKeys.Token, Factory );
	}

	/// <summary>
	/// Used only by Factory: it uses the default name and TokenTypeId and has no owner, so GetOwner
	/// returns null and every owner-guarded branch below is skipped for this definition.
	/// </summary>
	private TokenDefinition( ModelContext context ) : this( DefaultTokenName, TokenTypeId, null, context )
	{
	}
	/// <summary>
	/// The base gets the owner's Context when an owner is given and the context argument otherwise;
	/// Create passes no context, so a null owner there leaves the base with a null context.
	/// </summary>
	private TokenDefinition( String name, System.Guid tokenId, FacilityModel tokenOwner, ModelContext context = null ) : base( name, tokenOwner?.Context ?? context )
	{
		id = tokenId;
		owner = tokenOwner;
		// Every definition starts with a state named ReturnValue whose numeric value is 0, added
		// before any caller can add states of its own.
		StateVariable2 returnValue = new StateVariable2( "ReturnValue", false, false );
		returnValue.NumericValue = 0;
		returnValue.Description = ResourceStrings.ReturnValueDescription();
		GetStates().Append( returnValue );
	}
	/// <summary>
	/// Each facility-owned definition gets a fresh random Guid, unlike the default definition,
	/// which uses TokenTypeId.
	/// </summary>
	public static TokenDefinition Create( String name, FacilityModel owner ) { return new TokenDefinition( name, System.Guid.NewGuid(), owner ); }
	
	public System.Guid GetId() { return id; }
	public FacilityModel GetOwner() { return owner; }

	public override ObjectInstance CreateInstance( String name )
	{
	
		// Every token instance is created with private scope.
		return new TokenInstance( this, name, ElementScope.Private );
	
	}
	public override bool IsJustAFactory{  get{  return true;  }}
	public override Type ElementType{get{  return null;  }}
	public override Type RunSpaceType{get{  return null;  }}
	
	
	public static readonly string DefaultTokenName = "Token";
	/// <summary>
	/// Id given to each definition built by the context-only constructor.
	/// </summary>
	public static readonly Guid TokenTypeId = new Guid( "08106CA5-0813-4514-AD74-104AAA9F3088");
	
	
	/// <summary>
	/// Held in a static field, so each Resolve call reuses one delegate instead of allocating a new
	/// lambda.
	/// </summary>
	private static readonly Func<ModelContext, TokenDefinition> Factory =
		context => new TokenDefinition( context );

	/// <summary>
	/// Cached once and reused by every Name change notification.
	/// </summary>
	private static readonly PropertyChangedEventArgs NameChangedArgs = new PropertyChangedEventArgs( "Name" );

	#region element functions
[ElementFunction( "TimeCreated", UnitType = UnitType.Time )]
public static double GetTimeCreated ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	// The clock time recorded on the run space is the creation time, and TimeInProcess is measured
	// from it.
	return token.GetClockTime();

}

[ElementFunction( "TimeInProcess", UnitType = UnitType.Time )]
public static double GetTimeInProcess ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	// Elapsed time since creation: a token created at time 5 and queried at time 12 returns 7.
	return runSpace.GetTimeSource().GetCurrentTime() - token.GetClockTime();

}

[ElementFunction( "AssociatedObject", ElementReferenceReturnType = typeof( FacilityModel ))]
public static ExpressionValue GetAssociatedObject ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	// AssociatedObject follows ParentLink, while ContextObject follows Parent; the two links can
	// point at different objects.
	return (ExpressionValue)(ElementRunSpace)token.ParentLink;

}

[ElementFunction( "ContextObject" , ElementReferenceReturnType = typeof( FacilityModel ) )]
public static ExpressionValue GetContextObject ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	var token = (TokenRunSpace)runSpace;
	return (ExpressionValue)(ElementRunSpace)token.Parent;
}

[FunctionNamespace("SeizedResources", 7)]
[ElementFunction( "SeizedResources")]
public static double GetSeizedResources ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	// The bare name SeizedResources evaluates to the item count, the same as
	// SeizedResources.NumberItems.
	return GetSeizedResourceCount(runSpace, context);
}

[ElementFunction( "SeizedResources.NumberItems")]
public static double GetSeizedResourceCount ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	// A null seized list counts as empty and yields 0.
	var seized = token.GetSeizedResources();  return seized != null ? seized.Count : 0;

}

[ElementFunction( "SeizedResources.FirstItem" , ElementReferenceReturnType = typeof( FacilityModel ) )]
public static ExpressionValue GetSeizedFirstResource ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	var token = (TokenRunSpace)runSpace;
	var seized = token.GetSeizedResources();
	// A missing or empty list yields a null element reference rather than an error.
	return (ExpressionValue)(ElementRunSpace)(seized != null && seized.Count > 0 ? seized[0].TargetResource() : null);
}

[ElementFunction( "SeizedResources.LastItem" , ElementReferenceReturnType = typeof( FacilityModel ) )]
public static ExpressionValue GetSeizedLastResource ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	var token = (TokenRunSpace)runSpace;
	var seized = token.GetSeizedResources();
	return (ExpressionValue)(ElementRunSpace)(seized != null && seized.Count > 0 ? seized[seized.Count - 1].TargetResource() : null);
}

[ElementFunction( "SeizedResources.ItemAtIndex", "index", ElementReferenceReturnType = typeof( FacilityModel ) ) ]
public static ExpressionValue GetSeizedItemAtIndex ( ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] args )
{
	var token = (TokenRunSpace)runSpace;
	// The index is 1-based and the cast truncates toward zero, so 2.7 becomes 2.
	var index = (int)args[0].GetNumber();
	var seized = token.GetSeizedResources();
	// The valid range is 1 to Count: with three seizures, index 3 reads seized[2], while 0 or 4 is
	// out of range. Out of range throws when the run context asks for index errors and otherwise
	// returns ExpressionValue.ElementReferenceValue.
	if (seized == null || seized.Count < index || index < 1)
	{
		if (((ElementRunSpace)token).GetRunSpaceContext().IsIndexRangeErrorThrown())
		{
			throw new ExpressionException( string.Format( ResourceStrings.IndexOutOfRangeMessage(), "SeizedResources.ItemAtIndex" ) );
		}
		return ExpressionValue.ElementReferenceValue;
	}
	return (ExpressionValue)(ElementRunSpace)seized[index-1].TargetResource();

}

[ElementFunction( "SeizedResources.IndexOfItem" , "resource" )]
public static double GetSeizedIndexOfItem ( ElementRunSpace runSpace , IRunSpaceContext context , ExpressionValue[] args)
{
	var token = ( TokenRunSpace )runSpace;
	var resource = args[0].GetElement() as ObjectRunSpace;
	// Adding one turns IndexOfTarget's position into the 1-based form the other functions use; an
	// argument that is not an ObjectRunSpace gives 0.
	return resource != null ? SeizureQueries.IndexOfTarget( resource, token.GetSeizedResources() ) + 1 : 0;

}

[ElementFunction( "SeizedResources.Contains" , "resource" )]
public static double HasSeizedResource ( ElementRunSpace runSpace , IRunSpaceContext context , ExpressionValue[] args)
{
	var token = ( TokenRunSpace )runSpace;
	// A negative IndexOfTarget result counts as absent, so the function returns 0; otherwise it
	// returns 1.
	var resource = args[0].GetElement() as ObjectRunSpace;  return resource != null && SeizureQueries.IndexOfTarget( resource, token.GetSeizedResources() ) >= 0 ? 1 : 0;

}

[ElementFunction( "SeizedResources.CapacitySeizedOf" , "resource" )]
public static double GetSeizedCapacity ( ElementRunSpace runSpace , IRunSpaceContext context , ExpressionValue[] args)
{
	var token = ( TokenRunSpace )runSpace;
	var resource = args[0].GetElement() as ObjectRunSpace;
	if( resource == null)
	{
		return 0;
	}
	// The query runs over the token's own seized list; a non-resource argument already returned 0
	// above.
	return SeizureQueries.TotalUnitsFor( resource, token.GetSeizedResources() );

}

[ElementFunction( "SeizedResources.AggregateEfficiency" , "type" )]
public static double GetSeizedAggregateEfficiency ( ElementRunSpace runSpace , IRunSpaceContext context , ExpressionValue[] args)
{
	var token = ( TokenRunSpace )runSpace;
	// The numeric argument is cast straight to AggregateEfficiencyType, so the expression must
	// pass the enum's integer value.
	var type = (AggregateEfficiencyType)args[ 0 ].GetNumber();
	return SeizureQueries.AggregateSeizures( token.GetSeizedResources(), type );

}

[ElementFunction( "Task" , ExpressionResultTypeHint = ExpressionResultType.TaskReference )]
public static ExpressionValue GetTask ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	var token = (TokenRunSpace)runSpace;
	// The task reference is the token's entity; the TaskInfo functions below read through the same
	// entity.
	return (ExpressionValue)token.GetEntity();
}

[ElementFunction( "MaterialOrderDetail" , ExpressionResultTypeHint = ExpressionResultType.StockReplenishmentOrderReference )]
public static ExpressionValue GetMaterialOrderDetail ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	var token = (TokenRunSpace)runSpace;
	// MaterialOrderDetail returns the token's ActiveResource.
	return (ExpressionValue)token.ActiveResource;
}

[DeprecatedElementFunction("TableRow")]
public static double GetTableRow ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	// Adds one to the index TableRows reports, so expressions see a position one higher.
	return token.TableRows.GetCurrentIndex() + 1;

}

[DeprecatedElementFunction("TableRowCount")]
public static double GetTableRowCount ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	return token.TableRows.GetCount();

}

[DeprecatedElementFunction("HasAssociatedObject")]
public static double HasAssociatedObject ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	// Tests the same ParentLink that AssociatedObject returns.
	return token.ParentLink != null ? 1 : 0;

}

[DeprecatedElementFunction("TaskInfo.Name" )]
public static ExpressionValue GetTaskName ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	var token = (TokenRunSpace)runSpace;
	// With no entity the name is an empty string.
	return (ExpressionValue)(token.GetEntity() != null ? token.GetEntity().GetName() : string.Empty);
}

[DeprecatedElementFunction("TaskInfo.IDNumber")]
public static double GetTaskIdNumber ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	// With no entity the result is -1.
	return token.GetEntity() != null ? token.GetEntity().GetIdNumber() : -1;

}

[DeprecatedElementFunction("TaskInfo.AssociatedObject" , ElementReferenceReturnType = typeof( FacilityModel ) )]
public static ExpressionValue GetTaskAssociatedObject ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	var token = (TokenRunSpace)runSpace;
	// The null-conditional yields a null reference when the token has no entity.
	return (ExpressionValue)(ElementRunSpace)token.GetEntity()?.GetTaskSequenceExecution().GetAssociatedObject();
}

[DeprecatedElementFunction("TaskInfo.TimeStarted", UnitType = UnitType.Time )]
public static double GetTaskTimeStarted ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	// NaN, not 0, when there is no entity, so a task started at time 0 stays distinguishable.
	return token.GetEntity() == null ? double.NaN : token.GetEntity().GetTimeStarted();

}

[DeprecatedElementFunction("TaskInfo.SeizedResources" )]
public static double GetTaskSeizedResources ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	return GetTaskSeizedResourceCount(runSpace, context);
}

[DeprecatedElementFunction("TaskInfo.SeizedResources.NumberItems")]
public static double GetTaskSeizedResourceCount ( ElementRunSpace runSpace , IRunSpaceContext context)
{
	var token = ( TokenRunSpace )runSpace;
	// A missing entity and a null seized list both give 0.
	var seized = token.GetEntity()?.GetSeizedResources();  return seized != null ? seized.Count : 0;

}

[DeprecatedElementFunction("TaskInfo.SeizedResources.FirstItem" , ElementReferenceReturnType = typeof( FacilityModel ) )]
public static ExpressionValue GetTaskSeizedFirstResource ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	var token = (TokenRunSpace)runSpace;
	var seized = token.GetEntity()?.GetSeizedResources();
	return (ExpressionValue)(ElementRunSpace)((seized != null && seized.Count > 0) ? seized[0].TargetResource() : null);
}

[DeprecatedElementFunction("TaskInfo.SeizedResources.LastItem" , ElementReferenceReturnType = typeof( FacilityModel ) )]
public static ExpressionValue GetTaskSeizedLastResource ( ElementRunSpace runSpace, IRunSpaceContext context)
{
	var token = (TokenRunSpace)runSpace;
	var seized = token.GetEntity()?.GetSeizedResources();
	return (ExpressionValue)(ElementRunSpace)(seized != null && seized.Count > 0 ? seized[seized.Count - 1].TargetResource() : null);
}

[DeprecatedElementFunction("TaskInfo.SeizedResources.ItemAtIndex", new[] { "index" }, ElementReferenceReturnType = typeof( FacilityModel ) ) ]
public static ExpressionValue GetTaskSeizedItemAtIndex ( ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] args )
{
	var token = (TokenRunSpace)runSpace;
	var index = (int)args[0].GetNumber();
	var seized = token.GetEntity()?.GetSeizedResources();
	// Same 1-based range rule as SeizedResources.ItemAtIndex, applied to the entity's list.
	if (seized == null || seized.Count < index || index < 1)
	{
		if (((ElementRunSpace)token).GetRunSpaceContext().IsIndexRangeErrorThrown())
		{
			throw new ExpressionException( string.Format( ResourceStrings.IndexOutOfRangeMessage(), "TaskInfo.SeizedResources.ItemAtIndex" ) );
		}
		return ExpressionValue.ElementReferenceValue;
	}
	return (ExpressionValue)(ElementRunSpace)seized[index-1].TargetResource();

}

[DeprecatedElementFunction("TaskInfo.SeizedResources.IndexOfItem", new[] { "resource" } )]
public static double GetTaskSeizedIndexOfItem ( ElementRunSpace runSpace , IRunSpaceContext context , ExpressionValue[] args)
{
	var token = ( TokenRunSpace )runSpace;
	var resource = args[0].GetElement() as ObjectRunSpace;
	// Gives 0 when either the entity or the resource argument is missing.
	return token.GetEntity() != null && resource != null ? SeizureQueries.IndexOfTarget( resource, token.GetEntity().GetSeizedResources() ) + 1 : 0;

}

[DeprecatedElementFunction("TaskInfo.SeizedResources.Contains", new[] { "resource" } )]
public static double HasTaskSeizedResource ( ElementRunSpace runSpace , IRunSpaceContext context , ExpressionValue[] args)
{
	var token = ( TokenRunSpace )runSpace;
	var resource = args[0].GetElement() as ObjectRunSpace;  return token.GetEntity() != null && resource != null && SeizureQueries.IndexOfTarget( resource, token.GetEntity().GetSeizedResources() ) >= 0 ? 1 : 0;

}

[DeprecatedElementFunction("TaskInfo.SeizedResources.CapacitySeizedOf", new[] { "resource" } )]
public static double GetTaskSeizedCapacity ( ElementRunSpace runSpace , IRunSpaceContext context , ExpressionValue[] args)
{
	var token = ( TokenRunSpace )runSpace;
	var resource = args[0].GetElement() as ObjectRunSpace;
	// A missing entity or a non-resource argument yields 0 before any query runs.
	if( token.GetEntity() == null || resource == null)
	{
		return 0;
	}
	return SeizureQueries.TotalUnitsFor( resource, token.GetEntity().GetSeizedResources() );

}

	#endregion
	
	#region Grid Property Handling
	public override GridItemList GetGridPropertyItemList( GridItemList list, PropertyGridContext elementList )
	{
		PropertyGridItem category = list.AddCategory( ResourceStrings.GeneralCategory() );
		
		// The setter trims the typed name, and CanRenameTo is attached as the validator for the
		// row.
		list.Add( new PropertyGridItem( ResourceStrings.NameCaption(), category, Name,
					null, PropertyGridFeel.none, ResourceStrings.NameHelp(),
					new GridPropertyBase<String>( delegate{ return Name; }, delegate( String newName ){ Name = newName.Trim(); }, CanRenameTo ) ) );

		list.Add( new PropertyGridItem( ResourceStrings.DescriptionCaption(), category, Description,
					string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.DescriptionHelp(),
					new GridPropertyBase<String>( delegate{ return Description; }, delegate( String newDescription ){ SetDescription( newDescription ); } ) ) );

		// The base appends its own rows after the General category built here.
		return base.GetGridPropertyItemList(list, elementList);
	}
	
	protected override void OnDescriptionChanged()
	{
		base.OnDescriptionChanged();
		// Raised after the base handler, so listeners see the updated description.
		OnPropertyChanged( new PropertyChangedEventArgs("Description") );
	}
	#endregion

	#region Properties

	#region IItemDescriptor Members
	
	public object Item { get { return this; } }
	/// <summary>
	/// Every token definition is grouped under Tokens in item listings.
	/// </summary>
	public string Group { get { return "Tokens"; } }
	public int GroupImportance { get { return 0; } }
	public string DisplayName { get { return Name; } }
	public string ObjectType { get { return ElementTag; } }
	public string Category { get { return null; } }
	public int IconIndex { get { return 6; } }
	public Image Icon { get { return null; } }
	public int StateIconIndex { get { return -1; } }
	public string Summary { get { return null; } }
	
	public void Rename(string newName)
	{
		Name = newName;
	}
	
	public bool CanRenameTo( String sNew, ref String failureReason )
	{
		// Checks name syntax first; a name rejected here never reaches the owner check.
		if( !NameValidator.TryValidateName( sNew, ref failureReason ) )
		{
			return false;
		}
		// The owner check runs only when the name actually changes under NameComparer, so keeping
		// the current name passes.
		if( !NameComparer.AreEqual( Name, sNew ) && !GetOwner().IsValidIdentifier( sNew, ref failureReason ) )
		{
			return false;
		}
		return true;
	}
	
	#endregion

	#region IHasListData Members

	public System.ComponentModel.IBindingList ListData
	{
		// Exposes the state collection's own binding list, so bound views edit the states
		// directly.
		get { return GetStates().Items; }
	}
	#endregion

	#region IDataSource Members

	public bool IsReadOnly
	{
		get { return false; }
	}

	public bool IsOwnedBy(PropertyGridContext Owner)
	{
		// True only when the given grid context is this definition's owner object.
		return GetOwner() == Owner;
	}
	#endregion

	/// <summary>
	/// The name of the Token element
	/// </summary>
	
	public override string Name
	{
		get { return base.Name; }
		set
		{
			// The old name is captured before the base changes it, so the owner can be told both
			// names.
			String sOld = Name;
			base.Name = value;
			if (GetOwner() != null)
			{
				// The owner is notified on every assignment, even when the value is unchanged, and
				// before PropertyChanged is raised.
				GetOwner().OnTokenDefinitionRenamed( this, sOld );
			}
			OnPropertyChanged( NameChangedArgs );
		}
	}

	private NameIndex GetNameIndex()
	{
		// The index is built lazily from the states present at first use; after that, the Add,
		// Remove and Rename entries keep it in step.
		if (nameIndex == null)
		{
			nameIndex = new NameIndex();
			foreach (StateVariable2 state in GetStates())
			{
				nameIndex.Add( state.Name, state );
			}
		}
		return nameIndex;
	}

	private void AddStateEntry( String sName, Object obj )
	{
		GetNameIndex().Add( sName, obj );
	}

	private void RemoveStateEntry( String sName, Object obj )
	{
		GetNameIndex().Remove( sName, obj );
	}

	internal void RenameStateEntry( String sNew, String sOld, Object obj )
	{
		// The arguments are ordered new name, then old name.
		GetNameIndex().Rename( sNew, sOld, obj );
	}
	#endregion

	#region State Methods
	public override void NotifyStateAdded(StateCollection newDefinition, StateVariable2 state, int insertIndex)
	{
		// On add, the base runs first, then the index entry is added, then the owner updates its
		// bindings.
		base.NotifyStateAdded(newDefinition, state, insertIndex);
		AddStateEntry( state.Name, state );
	
		if (GetOwner() != null)
		{
			GetOwner().HandleBindingChange(this, newDefinition, state);
	
		}
	}
	public override void NotifyStateRemoved(StateCollection definition, StateVariable2 state)
	{
		// Removal runs in the reverse order: index entry and owner binding first, the base last.
		RemoveStateEntry(state.Name, state);
	
	
		if (GetOwner() != null)
		{
			GetOwner().DeleteBinding(state);
		}
		base.NotifyStateRemoved(definition, state);
	}

	public override void NotifyStateDefinitionRenamed(StateVariable2 stateDefinition, String sOldName)
	{
		// The name index and then the owner are updated before the base handler runs.
		RenameStateEntry( sOldName, stateDefinition.Name, stateDefinition );
	
		if (GetOwner() != null)
		{
			GetOwner().OnTokenStateRenamed( stateDefinition, sOldName );
		}
		base.NotifyStateDefinitionRenamed(stateDefinition, sOldName);
	}

	public override void NotifyStateDefinitionChangedDimensions(StateVariable2 stateDefinition)
	{
		if (GetOwner() != null)
		{
			// Only the owner is told about dimension changes; the name index does not change.
			GetOwner().OnTokenStateDimensionsChanged(stateDefinition);
		}
		base.NotifyStateDefinitionChangedDimensions(stateDefinition);
	}
	
	#endregion

	/// <summary>
	/// Determines if a proposed new member can be added to this structure
	/// </summary>
	/// <param name="newMemberName">The proposed new member name</param>
	/// <param name="reasonIfInvalid">The reason the new member is invalid</param>
	/// <returns>True if newMemberName can be used, otherwise false</returns>
	
	public override bool IsValidIdentifier(string newMemberName, ref string reasonIfInvalid)
	{
		// Checks the proposed member name against the state names in the index.
		return GetNameIndex().IsValidIdentifier(newMemberName, ref reasonIfInvalid);
	}

	public override string GetUniqueName(string sBaseName, bool bLookForCollision)
	{
		// Makes the name unique among this definition's state names.
		return GetNameIndex().MakeUniqueName(sBaseName, bLookForCollision);
	}

	internal void MigrateLegacyStates()
	{
		 // Runs from TokenInstance.BindPropertyInstanceReferences, and only when the first
		 // property definition is an ExpressionPropertyDefinition.
		 if( GetPropertyDefinitions()[0].GetType() == typeof( ExpressionPropertyDefinition ) )
		{
			// Inserting at 0 pushes the old first definition to index 1, and RemoveAt(1) then
			// drops it, replacing slot 0 in place.
			GetPropertyDefinitions().Insert( 0, ( PropertyDefinition ) CreateReportStatisticsDefinition() );
			GetPropertyDefinitions().RemoveAt( 1 );
			foreach (TokenInstance run in GetInstances())
			{
				// Each instance's property group gets the same insert-then-remove, so its slots
				// stay aligned with the definition's.
				run.propertyGroup.Insert( 0, GetPropertyDefinitions()[0].CreateInstance( run.propertyGroup ) );
				run.propertyGroup.RemoveAt( 1 );
			}
		}
	}

	public void WriteXml( XmlWriter xw, XmlWriteContext sni = null )
	{
		// Writes a Token element with a Name attribute, a Description child and the states, in
		// that order.
		xw.WriteStartElement( ElementTag );
		XmlHelper.WriteAttribute( xw, "Name", Name );
		XmlHelper.WriteElement( xw, "Description", Description );
		GetStates().WriteXml( xw, sni );
		xw.WriteEndElement();
	}

	public void ReadXml( XmlReader xr, LoadContext options, FacilityModel structureContext )
	{
		XmlHelper.ReadElement( xr, ElementTag, elementReader =>
		{
			String sNameToSet = elementReader.GetAttribute( "Name" );

			// The name is applied only when it is non-empty and differs from the current one.
			if( !string.IsNullOrEmpty( sNameToSet ) && !NameComparer.AreEqual( Name, sNameToSet ) )
			{
				if( options.GetFormat() == LoadContext.ExperimentFormat.Paste && GetOwner() != null )
				{
					// When pasting into an owner, the owner picks a unique name, so a pasted Token
					// next to an existing Token gets a different name.
					Name = GetOwner().GetUniqueName( sNameToSet, false );
				}
				else
				{
					Name = sNameToSet;
				}
			}

			XmlHelper.ReadStringElement( xr, "Description", SetDescription );
		},
		nested =>
		{
			// Nested child elements are handed to the state collection's reader.
			return GetStates().ReadXml( xr, options );
		} );
	}

	public static TokenDefinition ReadNewFromXml( XmlReader xr, LoadContext options, FacilityModel structureContext )
	{
		TokenDefinition retval = null;
		// Returns null unless the reader is on a Token element.
		if( xr.Name == ElementTag  )
		{
			// The definition is added to the facility's collection before its content is read.
			retval = structureContext.GetTokenDefinitions().AddNew();
			retval.ReadXml( xr, options, structureContext );
		} 
		return retval;
	}

	public event PropertyChangedEventHandler PropertyChanged;

	private void OnPropertyChanged( PropertyChangedEventArgs pce )
	{
		// A single null check followed by the call, so the handler is skipped when there are no
		// subscribers.
		if( PropertyChanged != null )
		{
			PropertyChanged( this, pce );
		}
	}

	public String ProjectItemName()
	{
		// Null when there is no owner or the owner has no Runtime.
		return GetOwner() != null && GetOwner().Runtime != null ? GetOwner().Runtime.Name : null;
	}
	public String ItemName()
	{
		return Name;
	}
	public String ItemTypeName()
	{
		return GetGridObjectClassName();
	}
	public String GetNameForKey( object searchKey )
	{
		// Keys are matched by reference against SearchKeys; any other key gives null.
		if( searchKey == SearchKeys.Name )
		{
			return "Name";
		}
		if( searchKey == SearchKeys.Description )
		{
			return "Description";
		}
		return null;
	}
	
	public String GetDisplayNameForKey( object displayKey )
	{
		// Returns the same strings as GetNameForKey.
		if( displayKey == SearchKeys.Name )
		{
			return "Name";
		}
		if( displayKey == SearchKeys.Description )
		{
			return "Description";
		}
		return null;
	}
	
	public String SearchableValueFor( object searchKey )
	{
		if(searchKey == SearchKeys.Name)
		{
			return Name;
		}
		if(searchKey == SearchKeys.Description)
		{
			return Description;
		}
		return null;
	}

	public void SubmitToSearch(ISearchSink shell, ExperimentRunner ctx)
	{
		// The name is always submitted to search.
		shell.SetSearchItem( this, SearchKeys.Name, ctx );
		// The description is submitted only when this definition belongs to the active model.
		if (IsOwnedBy(ctx.GetActiveModel()))
			shell.SetSearchItem( this, SearchKeys.Description, ctx );
	}

	/// <summary>
	/// Set once in the constructor: TokenTypeId for the default definition, a new Guid for each
	/// created one.
	/// </summary>
	private readonly System.Guid id;
	public const string ElementTag = "Token";

	private readonly FacilityModel owner;
	/// <summary>
	/// Null until GetNameIndex first builds it.
	/// </summary>
	private NameIndex nameIndex;
}
}
