using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using GalteZa;
using BrideLin.DTO;

namespace ScriptHost;


/// <summary>
/// To populate a DataGridView using 'result.DataBind()', we need a list.
/// </summary>
/// <typeparam name="T">Holds data record for an experiment (represented in generics for usage by both "ExperimentLogViewDTO" and "TransientExperimentLogViewDTO")</typeparam>
internal class ExpressionLogView<T> : List<T>, ITypedList where T : ILogExpressionRecord
{
	/// <summary>
	/// Computed once per closed generic type and shared by every view of that T, so it holds only
	/// T's own properties, never the expression columns.
	/// </summary>
	private static readonly PropertyDescriptorCollection SummaryProperties = TypeDescriptor.GetProperties(typeof(T));
	private readonly LogExpressionNameAndDataFormatDTO[] expressions;

	/// <summary>
	/// Constructor for normal conversion
	/// </summary>
	public ExpressionLogView(IEnumerable<T> database, LogExpressionNameAndDataFormatDTO[] expressions)
	{
		// The expression list is kept as given; a null list yields only the summary columns.
		this.expressions = expressions;
		this.AddRange(database);
	}

	/// <summary>
	/// Constructor only used for Dorvetec type parameters
	/// </summary>
	[Obsolete("Only here so we can use ExpressionLogView<T> as a type parameter")]
	public ExpressionLogView()
	{
	}

	private LogExpressionNameAndDataFormatDTO[] Expressions => this.expressions;

	protected LogExpressionValueDTO[] GetExpressionValues(T obj)
	{
		return obj.ExpressionValues;
	}

	#region ITypedList
	/// <summary>
	/// Column order is all of T's properties first, then one column per expression in array order;
	/// reordering either changes the grid's column indexing.
	/// </summary>
	public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
	{
		// Note: The PropertyDescriptor indexing is in the order defined in SetupExpressionColumns. 

		// First adds the summary table columns
		PropertyDescriptorCollection propertyDescriptorCollection = new PropertyDescriptorCollection(null);
		foreach (PropertyDescriptor summaryProperty in ExpressionLogView<T>.SummaryProperties)
		{
			propertyDescriptorCollection.Add(summaryProperty);
		}

		// Then create a property for each expression
		var expressions = this.Expressions;
		if (expressions != null)
		{
			foreach ( var item in expressions)
			{
				var propertyName = item.Name;

				// Add these properties as unbound real columns (i.e., not summary)
				switch (item.DataFormat)
				{
					// DataFormat decides the column type the grid sees, but GetValue returns the
					// stored value as is, so a mismatch between the two shows up only when the
					// grid uses the value.
					case ExpressionDataFormat.Real:
						propertyDescriptorCollection.Add( new ExpressionProperty<double>(propertyName, this ) );
						break;
					case ExpressionDataFormat.Integer:
						propertyDescriptorCollection.Add( new ExpressionProperty<Int32>(propertyName, this ) );
						break;
					case ExpressionDataFormat.String:
						propertyDescriptorCollection.Add( new ExpressionProperty<String>(propertyName, this ) );
						break;
					case ExpressionDataFormat.DateTime:
						propertyDescriptorCollection.Add( new ExpressionProperty<DateTime>(propertyName, this ) );
						break;
					case ExpressionDataFormat.Color:
						propertyDescriptorCollection.Add( new ExpressionProperty<Color>(propertyName, this ) );
						break;
					case ExpressionDataFormat.Boolean:
						propertyDescriptorCollection.Add( new ExpressionProperty<bool>(propertyName, this ) );
						break;
					case ExpressionDataFormat.TimeSpan:
						propertyDescriptorCollection.Add( new ExpressionProperty<TimeSpan>(propertyName, this ) );
						break;
					// NoValue and any unknown format get no column, so the column count can be
					// smaller than the expression count.
					case ExpressionDataFormat.NoValue:
					default:
						break;
				}
			}
		}

		return propertyDescriptorCollection;
	}

#pragma warning disable IDE0060 // Remove unused parameter
	/// <summary>
	/// A null list name is what a flat, unnamed list reports to the binding.
	/// </summary>
	public String GetListName(PropertyDescriptor[] listAccessors)
	{
		return null;
	}
#pragma warning restore IDE0060 // Remove unused parameter
	#endregion
	
	
	/// <summary>
	/// PropertyDescriptor that encapsulates the expression as an unbound real property (i.e., not a summary)
	/// </summary>
	private class ExpressionProperty<TValue> : PropertyDescriptor
	{
		private readonly ExpressionLogView<T> parent;

		/// <summary>
		/// Constructor
		/// </summary>
		public ExpressionProperty( String propName, ExpressionLogView<T> parent ) : base( propName, null )
		{
			this.parent = parent;
		}

		/// <summary>
		/// Returns false because this property doesn't have a reset value
		/// </summary>
		public override Boolean CanResetValue( object component )
		{
			return false;
		}

		public override Type ComponentType => typeof(T);

		/// <summary>
		/// Returns the expression value for the unbound property
		/// </summary>
		public override Object GetValue( Object component ) 
		{
			// A component that is not a T throws InvalidCastException here.
			T obj = (T)component;
			var expressions = this.parent.GetExpressionValues( obj );
			if (expressions != null)
			{
				// Linear search by exact, case-sensitive name; on duplicate names the first match
				// wins, and a missing name or null value array gives null.
				foreach (var value in expressions)
				{
					if (value.Name == this.Name)
					{
						return value.Value;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns false since this property is not read only
		/// </summary>
		public override bool IsReadOnly => false;

		public override Type PropertyType => typeof(TValue);

		/// <summary>
		/// Does nothing since this property does not have a reset value
		/// </summary>
		public override void ResetValue( Object component ) 
		{
		}

		/// <summary>
		/// Does nothing since expression values are not written back
		/// </summary>
		public override void SetValue( Object component, Object value ) 
		{
		}

		/// <summary>
		/// Returns false because we don't want the grid to serialize this property. 
		/// </summary>
		public override Boolean ShouldSerializeValue( Object component )
		{
			return false;
		}
	}
}
