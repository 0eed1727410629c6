/*
 * Exposes a list of log records to data binding with extra columns. Through ITypedList, a bound
 * control sees the record type's own properties plus one column for each named expression. Each
 * expression column is a descriptor that finds its value at read time by searching that record's
 * ExpressionValues for a matching name. The value's type comes from the expression's declared data
 * format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using GalteZa;
using BrideLin.DTO;

namespace App.Reports
{

	internal class ExpressionLogView<T0> : List<T0>, ITypedList where T0 : ILogExpressionRecord
	{
		private readonly LogExpressionNameAndDataFormatDTO[] expressions;

		/// <summary>
		/// Computed once for each closed generic type and shared by all instances, so the base
		/// columns are the same across views of one record type.
		/// </summary>
		private static readonly PropertyDescriptorCollection baseProperties = TypeDescriptor.GetProperties(typeof(T0));

		public ExpressionLogView(IEnumerable<T0> records, LogExpressionNameAndDataFormatDTO[] expressions)
		{
			this.expressions = expressions;
			base.AddRange(records);
		}
		/// <summary>
		/// The expressions field stays null here, so GetItemProperties returns only the record
		/// type's own properties.
		/// </summary>
		[Obsolete("Only here so we can use ExpressionLogView<T> as a type parameter")]
		public ExpressionLogView()
		{
		}
        
		private LogExpressionNameAndDataFormatDTO[] Expressions
		{
			get
			{
				return expressions;
			}
		}

		protected LogExpressionValueDTO[] GetExpressionValues(T0 record)
		{
			return record.ExpressionValues;
		}
        
		/// <summary>
		/// Builds a fresh collection on each call, with the base properties first and the
		/// expression columns after them, in the order of the expressions array.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			PropertyDescriptorCollection properties = new PropertyDescriptorCollection((PropertyDescriptor[])null);
			foreach (PropertyDescriptor i in baseProperties)
			{
				properties.Add(i);
			}
			
			if (this.Expressions != null)
			{
				LogExpressionNameAndDataFormatDTO[] v = this.Expressions;
				foreach (LogExpressionNameAndDataFormatDTO h in v)
				{
					string str = h.Name;
					// A data format not listed among these cases adds no column for that
					// expression.
					switch (h.DataFormat)
					{
						case ExpressionDataFormat.Real:
						{
							properties.Add(new ExpressionValueProperty<double>(str, this));
							break;
						}
						case ExpressionDataFormat.Integer:
						{
							properties.Add(new ExpressionValueProperty<int>(str, this));
							break;
						}
						case ExpressionDataFormat.String:
						{
							properties.Add(new ExpressionValueProperty<string>(str, this));
							break;
						}
						case ExpressionDataFormat.DateTime:
						{
							properties.Add(new ExpressionValueProperty<DateTime>(str, this));
							break;
						}
						case ExpressionDataFormat.Color:
						{
							properties.Add(new ExpressionValueProperty<Color>(str, this));
							break;
						}
						case ExpressionDataFormat.Boolean:
						{
							properties.Add(new ExpressionValueProperty<bool>(str, this));
							break;
						}
						case ExpressionDataFormat.TimeSpan:
						{
							properties.Add(new ExpressionValueProperty<TimeSpan>(str, this));
							break;
						}
					}
				}
			}
			return properties;
		}
		
		/// <summary>
		/// Returning null gives the list no name of its own.
		/// </summary>
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return null;
		}

		/// <summary>
		/// The type argument only sets the reported PropertyType. Values are returned as stored,
		/// without conversion.
		/// </summary>
		private class ExpressionValueProperty<T1> : PropertyDescriptor
		{
			private readonly ExpressionLogView<T0> logView;

			/// <summary>
			/// Passing null attributes gives the column no attributes, so it relies on the default
			/// display settings.
			/// </summary>
			public ExpressionValueProperty(string name, ExpressionLogView<T0> logView)
				: base(name, null)
			{
				this.logView = logView;
			}
			
			public override bool CanResetValue(object component)
			{
				return false;
			}
			
			public override Type ComponentType
			{
                get 
                { 
					return typeof(T0); 
				}
			}
			
			/// <summary>
			/// The first entry whose Name equals the column name, compared case-sensitively, wins.
			/// A record with no values array, or with no matching entry, shows null.
			/// </summary>
			public override object GetValue(object component)
			{
				T0 record = (T0)component;
				LogExpressionValueDTO[] expressionValues = this.logView.GetExpressionValues(record);
				if (expressionValues != null)
				{
					foreach (LogExpressionValueDTO dto in expressionValues)
					{
						if (dto.Name == this.Name)
						{
							return dto.Value;
						}
					}
				}
				return null;
			}
			
			public override bool IsReadOnly
			{
				get
				{
					return false;
				}
			}
			
			public override Type PropertyType
			{
				get
				{
					return typeof (T1);
				}
			}
			
			/// <summary>
			/// Reset and set both do nothing, so the record's expression values stay unchanged
			/// whatever a bound control writes.
			/// </summary>
			public override void ResetValue(object component)
			{
			}
			
			public override void SetValue(object component, object value)
			{
			}
			
			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}
		}
	}
}
