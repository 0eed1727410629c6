/*
 * Immutable cursor pairing a value, an optional element node and an expression kind. Instances
 * come only from static factories and shared sentinels, and callers read the value back as a
 * source definition or a property set, or test its kind.
 */
using App.Elements;
using App.Properties;
using Engine;
using App.Model;

namespace Engine;

/// <summary>
/// GetSourceNode tries a direct definition, then a table's state definition. GetValueSource checks
/// a grid context, then table columns, then repeating children. Both return null otherwise,
/// including for every sentinel.
/// </summary>
readonly struct EvalCursor{public readonly object Value;public readonly Element Node;public readonly ExpressionKind Kind;private EvalCursor(object value, Element node, ExpressionKind kind){Value=value; Node=node; Kind=kind;}[System.Runtime.CompilerServices.SpecialName]public ElementDefinitionBase GetSourceNode(){ElementDefinitionBase definition=Value as ElementDefinitionBase;if(definition!=null){return definition;}App.Tables.Table2 table=Value as App.Tables.Table2;if(table!=null){return table.GetScopeContext().GetStateDefinition();}return null; }[System.Runtime.CompilerServices.SpecialName]
public PropertyDefinitionSet GetValueSource(){PropertyGridContext context=Value as PropertyGridContext; if(context != null){return context.Bw();}App.Tables.Table2 table=Value as App.Tables.Table2; if(table != null){return table.GetScopeContext().GetPropertyColumns();}
RepeatingPropertyDefinition repeating=Value as RepeatingPropertyDefinition; if(repeating != null){return repeating.ChildDefinitions;}return null;}public static readonly EvalCursor Unset=new EvalCursor(null,null,ExpressionKind.Kind3);
/// <summary>
/// NullSource goes through FromSourceNode, so it is Kind0 with a null Value. The other sentinels
/// each use a different kind.
/// </summary>
public static readonly EvalCursor Missing=new EvalCursor(null,null,ExpressionKind.Kind5);public static readonly EvalCursor NullSource=FromSourceNode((ElementDefinitionBase)null);public static readonly EvalCursor Pending=new EvalCursor(null,null,ExpressionKind.Kind4);public static readonly EvalCursor Deferred=new EvalCursor(null,null,ExpressionKind.Kind6);public static readonly EvalCursor Skipped=new EvalCursor(null,null,ExpressionKind.Kind7);public static readonly EvalCursor Resolved=new EvalCursor(null,null,ExpressionKind.Kind9);
/// <summary>
/// Sentinels differ only by Kind, so compare Kind, not Value.
/// </summary>
public static readonly EvalCursor Failed=new EvalCursor(null,null,ExpressionKind.Kind8);public static readonly EvalCursor Invalid=new EvalCursor(null,null,ExpressionKind.Kind13);public static readonly EvalCursor Cancelled=new EvalCursor(null,null,ExpressionKind.Kind12);
/// <summary>
/// WithSourceNode swaps only the value and keeps the node and kind, so a Kind1 cursor stays Kind1.
/// </summary>
public static EvalCursor FromSourceNode(ElementDefinitionBase definition){return new EvalCursor(definition,null,ExpressionKind.Kind0);}public static EvalCursor FromSourceNodeWithRole(ElementDefinitionBase definition, Element node){return new EvalCursor(definition,node,ExpressionKind.Kind0);}public static EvalCursor FromSourceNodeWithKind(ElementDefinitionBase definition, Element node){return new EvalCursor(definition,node,ExpressionKind.Kind1);}public static EvalCursor WithSourceNode(EvalCursor cursor, ElementDefinitionBase definition){return new EvalCursor(definition,cursor.Node,cursor.Kind);
}public static EvalCursor Empty(){return new EvalCursor(null,null,ExpressionKind.Kind2);}public static EvalCursor FromObject(object value){return new EvalCursor(value,null,ExpressionKind.Kind10);}public static EvalCursor FromObjectWithKind(object value){return new EvalCursor(value,null,ExpressionKind.Kind11);}
/// <summary>
/// True for NullSource but not for FromSourceNodeWithKind(null, n), which has Kind1.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]internal bool IsNullValue(){return Kind == ExpressionKind.Kind0 && Value == null;}
/// <summary>
/// Ignores Value, so Empty() and NullSource match but FromObject (Kind10) does not.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]internal bool IsNullOrEmptyKind(){return Kind == ExpressionKind.Kind0 || Kind == ExpressionKind.Kind2 || Kind == ExpressionKind.Kind1;}}
