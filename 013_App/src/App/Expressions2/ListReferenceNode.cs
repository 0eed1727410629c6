using System;
using System.Linq;
using Dorvetec;

namespace App.Expressions2
{
	/// <summary>
	/// Holds a state value that refers to a list.
	/// </summary>
	internal class ListReferenceNode : App.Tables.ExpressionResultConverter<ListReference2, ListValueComparer>
	{
		// Gets called when the underlying list value changed, such as a reset
		private System.EventHandler ListValueChanged;

		// Since we're binding event handlers, we need to create the delegate exactly once
		// per instance, so we can unbind it later; otherwise, binding it multiple times
		// would result in multiple calls to the event handler when the event raised.
		private System.EventHandler GetListValueChangedHandler()
		{
			if (ListValueChanged == null)
			{
				ListValueChanged = new EventHandler(OnListValueChanged);
			}
			return ListValueChanged;
		}

		/// <summary>The list reference the state holds (the converter's value).</summary>
		private ListReference2 StoredValue { get => Value; set => Value = value; }

		public ListReferenceNode(App.Model.StateValueProperty context, App.Elements.ElementRunSpace connector) : base(context, connector)
		{
		}

		internal override void InitializeStateImpl(App.Model.StateRunSpace.InitializationKind sink)
		{
			// Clearing through SetList, rather than assigning StoredValue, detaches the handler
			// from the previous owner before the base initialization runs.
			this.SetList(ListReference2.Empty);
			base.InitializeStateImpl(sink);
		}
		private void SetList(ListReference2 ao)
		{
			// The handler moves only when the owning scope changes; a new list under the same
			// owner keeps the existing subscription, so it is never added twice.
			bool flag = !object.ReferenceEquals(this.StoredValue.Scope(), ao.Scope());
			if (flag)
			{
				// Unsubscribe before StoredValue is overwritten, because the old scope can only be
				// read from it. A scope that resolves to null has no handler to remove.
				AgentStatistics.ElementReferenceResolver.ResolveReference(this.StoredValue.Scope())?.RemoveSizeIndexChangedHandler(this.GetListValueChangedHandler());
			}
			this.StoredValue = ao;
			if (flag)
			{
				AgentStatistics.ElementReferenceResolver.ResolveReference(this.StoredValue.Scope())?.AddSizeIndexChangedHandler(this.GetListValueChangedHandler());
			}
		}

		/// <summary>
		/// Sets the referenced list from the list held by the given expression value.
		/// </summary>
		public override Engine.ExpressionValue ExpressionValue
		{
			get
			{
				return base.ExpressionValue;
			}
			set
			{
				ListReference2 value_s = value.GetList();
				this.SetList(value_s);
				// Subscribers are notified only after the new list and its handler are in place.
				this.NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
			}
		}

		public override object TableValue(App.Expressions3.IUnitContext fieldInstance)
		{
			if (this.StoredValue.IsUnbound())
			{
				// Shown in tables when no list is bound.
				return "[None]";
			}
			return this.StoredValue.QualifiedName();
		}

		public override void SetTableValue(object value, App.Expressions3.IUnitContext fieldInstance)
		{
			// A list reference can never be set directly in a table
		}

		public override ExpressionResultType ExpressionType
		{
			get
			{
				return ExpressionResultType.ListReference;
			}
		}

		/// <summary>
		/// This is called whenever the list changes. The reference is reset to the empty list.
		/// </summary>
		private void OnListValueChanged(object o, EventArgs e)
		{
			this.SetList(ListReference2.Empty);
		}
	}
}
