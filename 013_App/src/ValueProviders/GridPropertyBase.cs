/*
 * A grid row that reads and writes its value through delegates given at construction. Optional
 * callbacks supply visibility, enabled state, error text, drop-down values, child rows and color.
 * When a callback is left null, a fixed default applies: visible, enabled, no error text, no list,
 * no children and Color.Empty. The grid passes values in as object, and they are cast to T0 before
 * the typed virtual methods run. Subclasses override those methods to move storage elsewhere.
 * Every shorter constructor ends in the full one.
 */
using System;
using PropertyGrid;

namespace ValueProviders
{
	internal class GridPropertyBase<T0> : IGridProperty
	{
		/// <summary>A row that is only read: no setter, nothing else.</summary>
		public GridPropertyBase(Func<T0> getter) : this(getter, (Action<T0>)null)
		{
		}

		/// <summary>
		/// Builds a row whose children come from collFunc, with every other callback left null.
		/// </summary>
		public GridPropertyBase(Func<T0> getter, Action<T0> setter, Func<IObjectCollection> collFunc) : this(getter, setter, null, null, null, null, null, collFunc, null)
		{
		}

		public GridPropertyBase(Func<T0> getter, Action<T0> setter, Func<string[]> displayedValuesNeeded) : this(getter, setter, null, displayedValuesNeeded, null, null, null, null, null)
		{
		}

		public GridPropertyBase(Func<T0> getter, Action<T0> setter, PropertyValidator<T0> validator = null, Func<string[]> displayedValuesNeeded = null, Func<string> errorTextSource = null, Func<bool> visibilityCondition = null, Func<bool> enabledCondition = null, Func<IObjectCollection> collFunc = null, Func<System.Drawing.Color> colorSource = null)
		{
			this.getter = getter;
			this.setter = setter;
			this.Validator = validator;
			this.DisplayedValues = displayedValuesNeeded;
			this.SetVisibilityCondition(visibilityCondition);
			this.SetEnabledCondition(enabledCondition);
			this.SetErrorTextSource(errorTextSource);
			this.ChildrenSource = collFunc;
			this.SetColorSource(colorSource);
		}

		public object GetProperty()
		{
			return this.GetPropertyValue();
		}

		/// <summary>
		/// With no getter, the row reads as default(T0), for example null for string or 0 for int.
		/// </summary>
		protected virtual T0 GetPropertyValue()
		{
			if (this.getter != null)
			{
				return this.getter();
			}
			return default(T0);
		}

		public void SetProperty(object value)
		{
			// The value must be a T0, or null when T0 is a reference type. Otherwise the cast
			// throws before the setter runs. A null value with a value-type T0 also throws.
			this.SetPropertyValue((T0)((object)value));
		}

		protected virtual void SetPropertyValue(T0 value)
		{
			// A null setter makes writes silently do nothing.
			if (this.setter != null)
			{
				this.setter(value);
			}
		}

		public bool ValidateProperty(object value, ref string errorText)
		{
			return this.Validate((T0)((object)value), ref errorText);
		}

		protected virtual bool Validate(T0 value, ref string errorText)
		{
			// With no validator, every value is accepted and errorText is left untouched.
			// Otherwise the validator decides and may fill in errorText.
			return this.Validator == null || this.Validator(value, ref errorText);
		}

		public bool HasValidator()
		{
			return this.Validator != null;
		}

		public virtual Type ValueType
		{
			get
			{
				return typeof(T0);
			}
		}

		public virtual bool IsVisible()
		{
			// A missing condition means the row is always visible.
			return this.GetVisibilityCondition() == null || this.GetVisibilityCondition()();
		}

		public virtual bool IsEnabled()
		{
			return this.GetEnabledCondition() == null || this.GetEnabledCondition()();
		}

		public void SetEnabled(bool enabled)
		{
			this.SetEnabledValue(enabled);
		}

		/// <summary>
		/// The base class keeps no enabled state, so SetEnabled has no effect here and IsEnabled
		/// still follows the enabled condition. Rows with their own storage, such as the
		/// array-backed row, override this method.
		/// </summary>
		protected virtual void SetEnabledValue(bool enabled)
		{
		}

		public System.Drawing.Color GetColor()
		{
			return (this.GetColorSource() == null) ? System.Drawing.Color.Empty : this.GetColorSource()();
		}

		public virtual int ImageIndex()
		{
			// -1 means no image. Subclasses return 0 or higher to pick one.
			return -1;
		}

		public virtual string[] DisplayedValuesNeeded()
		{
			return (this.DisplayedValues == null) ? null : this.DisplayedValues();
		}

		public virtual string ErrorText
		{
			get
			{
				// Error text is hidden only when showErrors is set and a visibility condition
				// exists and returns false. If the condition is null, the ?. yields null, and null
				// == false is false, so the text is still shown. When showErrors is false, the
				// visibility condition is not consulted at all.
				return (this.GetShowErrors() && this.GetVisibilityCondition()?.Invoke() == false) ? null : ((this.GetErrorTextSource() == null) ? null : this.GetErrorTextSource()());
			}
		}

		public virtual IObjectCollection GetChildren()
		{
			return (this.ChildrenSource == null) ? null : this.ChildrenSource();
		}

		public PropertyValidator<T0> Validator
		{
			get
			{
				return this.validator;
			}
			set
			{
				this.validator = value;
			}
		}

		public Func<string[]> DisplayedValues
		{
			get
			{
				return this.displayedValues;
			}
			set
			{
				this.displayedValues = value;
			}
		}

		public Func<IObjectCollection> ChildrenSource
		{
			get
			{
				return this.childrenSource;
			}
			set
			{
				this.childrenSource = value;
			}
		}

		/// <summary>
		/// Shared by every row with the same T0. The getter yields default(T0) and the setter
		/// discards its argument.
		/// </summary>
		public static Func<T0> DefaultGetter => GridPropertyBase<T0>.defaultGetter;

		public static Action<T0> DefaultSetter => GridPropertyBase<T0>.defaultSetter;

		public bool GetShowErrors()
		{
			return this.showErrors;
		}

		public void SetShowErrors(bool showErrors)
		{
			this.showErrors = showErrors;
		}

		public Func<bool> GetVisibilityCondition()
		{
			return this.visibilityCondition;
		}

		public void SetVisibilityCondition(Func<bool> condition)
		{
			this.visibilityCondition = condition;
		}

		public Func<bool> GetEnabledCondition()
		{
			return this.enabledCondition;
		}

		public void SetEnabledCondition(Func<bool> condition)
		{
			this.enabledCondition = condition;
		}

		public Func<string> GetErrorTextSource()
		{
			return this.errorTextSource;
		}

		public void SetErrorTextSource(Func<string> source)
		{
			this.errorTextSource = source;
		}

		public Func<System.Drawing.Color> GetColorSource()
		{
			return this.colorSource;
		}

		public void SetColorSource(Func<System.Drawing.Color> source)
		{
			this.colorSource = source;
		}

		private readonly Func<T0> getter;
		private readonly Action<T0> setter;
		private PropertyValidator<T0> validator;
		private Func<string[]> displayedValues;
		private bool showErrors;
		private Func<bool> enabledCondition;
		private Func<IObjectCollection> childrenSource;
		private Func<bool> visibilityCondition;
		private Func<string> errorTextSource;
		private Func<System.Drawing.Color> colorSource;
		/// <summary>
		/// Each closed generic type gets its own pair of static delegates, created once.
		/// </summary>
		private static readonly Func<T0> defaultGetter = () => default(T0);
		private static readonly Action<T0> defaultSetter = value => { };
	}
}
