/*
 * Pairs a resolved selection rule with the object run space it was resolved in, and forwards
 * initialization, notifications, candidate selection and ordering to that rule. Each forwarded
 * call wraps the entry's run space in a ScopedExecutionContext first. When the rule is missing or
 * lacks the optional interface, the call does nothing, returns null or returns 0.
 */
using AutoCompleteProviders;
using App.Elements;

namespace AddInLoader;

using System;
using GalteZa;
using GalteZa.Extensions;
using App.Properties;
using App.Inventory;
using App.Facility;
using App.Bindings;
using App.Model;
using AddInContexts;
using AddInRegistry;

internal struct SelectionRuleEntry
{
	#region .ctors

	public SelectionRuleEntry(GalteZa.Extensions.ISelectionRule rule, ObjectRunSpace runSpace)
	{
		this.rule = rule;
		this.runSpace = runSpace;
	}
	#endregion .ctors


	#region static methods

	/// <summary>
	/// Holds no rule, so every method on it does nothing, returns null or returns 0.
	/// </summary>
	public static readonly SelectionRuleEntry Empty = new SelectionRuleEntry(null, null);
	public static SelectionRuleEntry Create(IRunSpaceContext context, RuleReferenceProperty property)
	{
		// Starts as the parent run space and is passed by reference to the lookup, so the entry
		// keeps whatever run space the lookup leaves in it.
		ObjectRunSpace runSpace = context.ParentObjectRunSpace;
		GalteZa.Extensions.ISelectionRule rule = (property.GetReferencedItem(context, context.ParentObjectRunSpace, ref runSpace) as ReferencedItem)?.GetSelectionRule();

		// A missing rule is reported only when the property evaluates to exactly 1.0; an entry is
		// returned either way, possibly with a null rule.
		if (rule == null && ((PropertyInstance)property).Eval(context, context.ParentObjectRunSpace) == 1.0)
		{
			ErrorReporter.Report(context, property, string.Format(ResourceStrings.InvalidSelectionRuleReference(), property.GetStringValue(context, context.ParentObjectRunSpace), property.GetName()));
		}

		return new SelectionRuleEntry(rule, runSpace);
	}
	#endregion static methods

	#region properties

	private readonly GalteZa.Extensions.ISelectionRule rule;
	public readonly GalteZa.Extensions.ISelectionRule GetRule()
	{
		return this.rule;
	}
	private readonly ObjectRunSpace runSpace;
	public readonly ObjectRunSpace GetRunSpace()
	{
		return this.runSpace;
	}
	#endregion properties

	#region methods

	public void Initialize(IRunSpaceContext context, ElementRunSpace element, Entity2 queue)
	{
		if (this.GetRule() is GalteZa.Extensions.ISelectionRuleInitializable initializable)
		{
			ScopedExecutionContext executionContext = new ScopedExecutionContext(context, element, null, this.GetRunSpace());
			initializable.Initialize(executionContext, new SelectionRuleInitData(queue));
		}
	}

	public void Notify(IRunSpaceContext context, ElementRunSpace element, ObjectRunSpace target, GalteZa.Extensions.SelectionRuleNotificationReason reason)
	{
		if (this.GetRule() is GalteZa.Extensions.ISelectionRuleNotifiable notifiable)
		{
			ScopedExecutionContext ruleContext = new ScopedExecutionContext(context, element, null, this.GetRunSpace());
			// The rule's own context has no target, while the target context adds the target
			// object and travels inside the notification.
			ScopedExecutionContext targetContext = new ScopedExecutionContext(context, element, target, this.GetRunSpace());
			notifiable.Notify(ruleContext, new SelectionRuleNotification(targetContext, reason));
		}
	}
	public IExecutionContext SelectContext(System.Collections.Generic.IEnumerable<IExecutionContext> candidates)
	{
		return this.GetRule()?.Select(candidates);
	}

	/// <summary>
	/// When this entry's rule is not comparable, the entries rank as equal.
	/// </summary>
	public int CompareRules(SelectionRuleEntry other)
	{
		if (this.GetRule() is IComparable<GalteZa.Extensions.ISelectionRule> comparable)
		{
			return comparable.CompareTo(other.GetRule());
		}
		return 0;
	}
	#endregion
}
