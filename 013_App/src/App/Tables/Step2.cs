/*
 * Describes one kind of process step for the property grid, and finds and lists the available
 * kinds. Each Step2 has an entry point, an exit point and, if requested, an alternate exit. Its
 * index is 2 without the alternate exit and 3 with it. Static helpers read StepCategoryAttribute
 * and StepNotUsedAttribute from each step class. Other helpers build each subclass through
 * reflection, keep its Factory, and pass name-sorted lists or name dictionaries to the
 * ModelContext. FindStepDefinition looks up a name in three places: a scripted binding, then the
 * standard steps, then a user-defined step keyed by GUID. TypedStep<T0> keeps one instance per
 * concrete type on the context, and that instance is the Factory of every instance of that type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Tables;
using App.Tokens;
using Parsing;
using PropertyGrid;
using StepDefinitions;
using static AddInContexts.ResourceStrings;

namespace App.Tables
{

#region Step Base

/// <summary>
/// The class representing a property setting for a specific step in a process flow.
/// </summary>
internal class Step2 : PropertyGridContext, IGridObject
{
    /// <summary>
    /// Set only by the constructor: 2 when no alternate exit is given, 3 when one is.
    /// </summary>
    private int _index;

    /// <summary>
    /// Returned by the base Factory; TypedStep overrides Factory and does not read this field.
    /// </summary>
    private readonly Step2? _factory;
    private EntryPointPropertyDefinition _entryPoint;

    private ExcludedItemB _exitPoint;

    private ExcludedItemB? _altExitPoint;

    /// <summary>
    /// Every step gets an Entry and an Exit point labelled from resource strings; the optional
    /// tuple adds a third, alternate exit point.
    /// </summary>
    public Step2( string name, ModelContext context, (string, string, string)? altExit = null ) : base( name, context )
    {
        SetEntryPoint( new EntryPointPropertyDefinition( "Entry" )
        {
            DisplayName = aLF(),
            Description = aLe(),
        } );

        SetExitPoint( new ExcludedItemB( "Exit" )
        {
            DisplayName = aLG(),
            Description = aLf(),
        } );

        if ( !altExit.HasValue )
        {
            SetIndex( 2 );
            return;
        }

        // Tuple items map in order to the point's name, DisplayName and Description.
        AltExitPoint = new ExcludedItemB( altExit.Value.Item1 )
        {
            DisplayName = altExit.Value.Item2,
            Description = altExit.Value.Item3,
        };
        SetIndex( 3 );
    }

    public int GetIndex() => _index;

    private void SetIndex( int index ) => _index = index;

    public virtual Step2? Factory => _factory;

    public override bool IsJustAFactory => true;

    public EntryPointPropertyDefinition GetEntryPoint() => _entryPoint;

    public void SetEntryPoint( EntryPointPropertyDefinition entryPoint ) => _entryPoint = entryPoint;

    public ExcludedItemB GetExitPoint() => _exitPoint;

    public void SetExitPoint( ExcludedItemB exitPoint ) => _exitPoint = exitPoint;

    public ExcludedItemB? AltExitPoint { get => _altExitPoint; set => _altExitPoint = value; }

    /// <summary>
    /// A static readonly delegate, so LoadSteps hands the context the same Func instance on every
    /// call.
    /// </summary>
    private static readonly Func< ModelContext, List< Step2 > > CollectStepsFactory = CollectSteps;

    #region Class Factory and Subclass Methods

    //CLASS FACTORY
    public virtual StepBase CreateStep( string name, ProcessElement process )
    {
        // The cast throws InvalidCastException if CreateInstance yields something that is not a
        // StepBase; the process is attached only after creation.
        var step = ( StepBase )CreateInstance( name );
        step.Process = process;

        return step;
    }

    #endregion Class Factory and Subclass Methods

    #region IProcessStep Members

    #region Name

    /// <summary>
    /// The resource string is a format pattern, with the step's Name as argument {0}.
    /// </summary>
    public override string GetGridObjectClassName() => string.Format( ResourceStrings.aLh(), Name );

    /// <summary>A step shows no description of its own in the property grid.</summary>
    public string GetGridObjectDescription() => null;

    /// <summary>The step is named in the property grid by its name.</summary>
    public string GetGridObjectInstanceName() => Name;

    #endregion Name

    #region Time

    #endregion Time

    #region Type

    #endregion Type

    #region xxx

    /// <summary>
    /// Adds all properties to the list
    /// </summary>
    /// <param name="bag"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    public override GridItemList GetGridPropertyItemList( GridItemList bag, PropertyGridContext? context )
    {
        // Only properties flagged CanDisplayInPropertyGrid become grid items; the context argument
        // is not used.
        foreach ( var prop in dVV.Properties() )
        {
            if ( !prop.CanDisplayInPropertyGrid )
                continue;

            var temp = prop.GetGridItemProperties( dVV );
            // The item's category is looked up or added in the bag by its name before the item is
            // added, so items are grouped under that category.
            temp.SetCategory( bag.AddCategory( temp.GetCategoryName() ) );
            bag.Add( temp );
        }

        return bag;
    }

    #endregion xxx

    public EntryPointPropertyDefinition EntryPointItem() => GetEntryPoint();

    public ExcludedItemB ExitPointItem() => GetExitPoint();

    #region head
    /// <summary>
    /// Only attributes declared on the runtime type itself count (inherit is false); the first
    /// StepCategoryAttribute gives the category, otherwise "Steps".
    /// </summary>
    public static string GetStepCategory( Step2 step )
    {
        const string defaultCategory = "Steps";
        var attributes = step.GetType().GetCustomAttributes( typeof( Dorvetec.Containers.StepCategoryAttribute ), false );
        if ( ( attributes != null ) && ( attributes.Length >= 1 ) && attributes[0] is Dorvetec.Containers.StepCategoryAttribute )
        {
            return ( (Dorvetec.Containers.StepCategoryAttribute)attributes[0] ).Category;
        }

        return defaultCategory;
    }

    public static bool IsStepUsed( Type stepType )
    {
        // Any StepNotUsedAttribute declared directly on the type marks it unused; one on a base
        // class is ignored.
        var attributes = stepType.GetCustomAttributes( typeof( Dorvetec.Containers.StepNotUsedAttribute ), false );
        if ( ( attributes is not null ) && ( attributes.Length > 0 ) )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True only when the type's own StepCategoryAttribute names a PairedStep; a type with no such
    /// attribute returns false.
    /// </summary>
    public static bool HasPairedStep( Step2 step )
    {
        var attributes = step.GetType().GetCustomAttributes( typeof( Dorvetec.Containers.StepCategoryAttribute ), false );
        if ( ( attributes is not null ) && ( attributes.Length > 0 ) && ( (Dorvetec.Containers.StepCategoryAttribute)attributes[0] ).PairedStep is not null )
        {
            return true;
        }

        return false;
    }

    public static bool IsPairedWith( Step2 step, Step2 pairedStep )
    {
        var attributes = step.GetType().GetCustomAttributes( typeof( Dorvetec.Containers.StepCategoryAttribute ), false );
        // Compares against the exact runtime type of pairedStep, so a subclass of the named paired
        // type does not match.
        if ( ( attributes is not null ) && ( attributes.Length > 0 ) && ( (Dorvetec.Containers.StepCategoryAttribute)attributes[0] ).PairedStep == pairedStep.GetType() )
        {
            return true;
        }

        return false;
    }

    public static void StoreSteps( ModelContext context, List< Step2 > steps )
    {
        // Sorts the caller's list in place by Name before passing it to the context under key dQc.
        SortSteps( steps );
        context.A( ModelContext.ModelKeys.dQc, steps );
    }

    /// <summary>
    /// Culture-sensitive comparison of Name; Name is assumed non-null, and a null on the left would
    /// throw.
    /// </summary>
    private static void SortSteps( List< Step2 > steps ) => steps.Sort( ( x, y ) => x.Name!.CompareTo( y.Name ) );

    /// <summary>
    /// Uses the same key dQc that StoreSteps writes to.
    /// </summary>
    public static List< Step2 > LoadSteps( ModelContext context ) => context.A( ModelContext.ModelKeys.dQc, CollectStepsFactory );

    /// <summary>
    /// The type needs a constructor, public or not, that takes a single ModelContext; otherwise
    /// Activator throws MissingMethodException.
    /// </summary>
    protected static Step2 CreateStepOfType( Type stepType, ModelContext context ) => ( Step2 )Activator.CreateInstance( stepType, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
        System.Reflection.BindingFlags.NonPublic, null, [context], null )!;

    private static readonly Func< ModelContext, Dictionary< string, Step2 > > CollectStepsByNameFactory = CollectStepsByName;

    private static List< Step2 > CollectSteps( ModelContext context )
    {
        var knownSteps = new List< Step2 >();

        // Visits each Step2 subclass reported by TypeScanner; the six types listed, the begin and
        // end steps, user-defined, placeholder and scripted steps, never appear in this list.
        TypeScanner.ForEachSubclassOf< Step2 >( step =>
        {
            if ( ( step != typeof( BeginStep ) ) &&
                 ( step != typeof( EndStep ) ) &&
                 ( step != typeof( StepDefinition ) ) && // user defined step
                 ( step != typeof( PlaceholderStepDefinition ) ) &&
                 ( step != typeof( PlaceholderBranchedStepDefinition ) ) &&
                 ( step != typeof( ScriptedStep ) ) )
            {
                //not used for anticipated future steps
                if ( IsStepUsed( step ) )
                {
                    // A temporary instance is built only to get its Factory (for TypedStep
                    // subclasses, the per-context singleton); steps whose Factory is null are left
                    // out.
                    var created = ( CreateStepOfType( step, context ) );
                    if ( created.Factory is not null )
                    {
                        knownSteps.Add( created.Factory );
                    }
                }
            }
        } );

        SortSteps( knownSteps );
        return knownSteps;
    }

    //make sure that reflection gets used only the first time
    public static Dictionary< string, Step2 > LoadStepsByName( ModelContext context ) => context.A( ModelContext.ModelKeys.dQD, CollectStepsByNameFactory );

    /// <summary>
    /// Uses the same exclusions as CollectSteps, keyed by each instance's Name, with the Factory as
    /// the value.
    /// </summary>
    private static Dictionary< string, Step2 > CollectStepsByName( ModelContext context )
    {
        var dict = new Dictionary< string, Step2 >();
        TypeScanner.ForEachSubclassOf< Step2 >( ( step ) =>
        {
            if ( ( step != typeof( BeginStep ) ) &&
                 ( step != typeof( EndStep ) ) &&
                 ( step != typeof( StepDefinition ) ) && // user defined step
                 ( step != typeof( PlaceholderStepDefinition ) ) &&
                 ( step != typeof( PlaceholderBranchedStepDefinition ) ) &&
                 ( step != typeof( ScriptedStep ) ) )
            {
                var created = ( CreateStepOfType( step, context ) );
                if ( created.Factory is not null )
                {
                    // Dictionary.Add throws ArgumentException if two step types have the same
                    // Name.
                    dict.Add( created.Name!, created.Factory );
                    // SetRow is also registered under SetTable, so both names resolve to the same
                    // factory.
                    if ( created.Name == "SetRow" )
                    {
                        //add old name
                        dict.Add( "SetTable", created.Factory );
                    }
                }
            }
        } );

        return dict;
    }

    /// <summary>
    /// Returns the step definition for the given name, either a standard step or a user defined step
    /// </summary>
    /// <param name="name"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    public static Step2? FindStepDefinition( string name, ModelContext context, FacilityModel? parentObjDef )
    {
        // Lookup order: first a scripted step bound to the parent facility model, then standard
        // steps by name, then a user-defined step whose id is the name parsed as a GUID.
        if ( ScriptedStepBinding.TryResolve( name, parentObjDef, out var owned ) )
        {
            return owned;
        }

        if ( LoadStepsByName( context ).TryGetValue( name, out var standardStepDefn ) && standardStepDefn is not null )
        {
            return standardStepDefn;
        }

        try
        {
            // check if a user defined step, in which case the UDS id (GUID) is passed in
            if ( standardStepDefn is null && ( StepDefinition.LoadSteps( context ) is not null ) ) // For non-standards, we may have a GUID
            {
                // new Guid throws FormatException for a name that is not a GUID, such as an
                // unknown standard name; the catch logs it through Trace and the method returns
                // null.
                var userDefinedStepDefinition = StepDefinition.LoadSteps( context ).GetDefinitionFor( new Guid( name ) );
                if ( userDefinedStepDefinition is not null )
                {
                    // Wraps the found definition in a new StepDefinition and returns that
                    // wrapper's Factory, not the wrapper itself.
                    return new StepDefinition( userDefinedStepDefinition, context ).Factory;
                }
            }
        }
        catch( Exception ex)
        {
            Trace.TraceError($"Exception attempting to find user defined step for '{name ?? string.Empty}'. Message: {ex.Message}, Stack trace: {ex.StackTrace}");
        }

        return null;
    }

    public override ObjectInstance CreateInstance( string name )
    {
        // Instance creation is delegated to Factory; for TypedStep subclasses that is the per-type
        // singleton.
        return Factory.CreateInstance( name );
    }

    public override IEnumerable< string > AdditionalDisplayCategoriesInOrder
    {
        get
        {
            // The two extra display categories are yielded in this fixed order.
            yield return ResourceStrings.cs();
            yield return ResourceStrings.cP();
        }
    }

    protected override Type? AdditionalPropertiesForSpreadsheetInstanceType => typeof( StepBase );

    #endregion head

    #endregion IProcessStep Members
}

#endregion Step Base

}

namespace App.Facility
{

#region Step Base

/// <summary>
/// The class representing a property setting for a specific step in a process flow.
/// </summary>
internal abstract class TypedStep< T0 > : Step2
    where T0 : TypedStep< T0 >

{
    protected TypedStep( string name, ModelContext context, (string, string, string)? altExit = null ) : base( name, context, altExit )
    {
    }

    /// <summary>
    /// Returns the single T0 for this context; the first caller creates it through
    /// CreateStepOfType, and later callers get the same object.
    /// </summary>
    public static T0 LoadSteps( ModelContext context )
    {
        //get a singleton, stored on the context
        var dictNamedSingletons = context.A( ModelContext.ModelKeys.dQI, SingletonCacheFactory );
        // Locking the Type-to-step dictionary kept under key dQI stops two threads from both
        // creating a T0 for the same context.
        lock( dictNamedSingletons ) //must be thread safe...
        {
            if ( !dictNamedSingletons.TryGetValue( typeof( T0 ), out var singleton ) )
            {
                // The constraint T0 : TypedStep<T0> makes T0 the concrete subclass, and exactly
                // that type is created, so the cast matches.
                singleton = ( T0 )CreateStepOfType( typeof( T0 ), context );
                dictNamedSingletons[ typeof( T0 ) ] = singleton;
            }

            return ( T0 )singleton;
        }
    }

    /// <summary>
    /// Every instance of a TypedStep subclass reports the same context-wide singleton as its
    /// Factory, found using the ModelContext from HXo.
    /// </summary>
    public override Step2? Factory => ( Step2 )LoadSteps( this.HXo );

    /// <summary>
    /// Supplies an empty Type-to-step dictionary for key dQI.
    /// </summary>
    private static readonly Func< ModelContext, Dictionary< Type, Step2 > > SingletonCacheFactory = _ => new Dictionary< Type, Step2 >();
}

#endregion Step Base

}
