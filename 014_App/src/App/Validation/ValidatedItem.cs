/*
 * Keeps an error descriptor and derives from it the object type, object name and property prefix
 * shown in an error list; each comes back null when no descriptor is set.
 */
using Licensing;
using GridDataImport;
using Numeric;
using Bindings2;
using ElementContext = App.Model.PropertyGridContext;

#nullable enable
namespace App.Validation
{
public abstract class ValidatedItem : ElementInstance, IErrorListProvider
	{
		private ErrorDetail propertyDescriptor;

		internal ValidatedItem(ElementContext context, string name)
			: base(context, name)
		{
		}

		public ErrorDetail GetPropertyDescriptor()
		{
			return propertyDescriptor;
		}

		public void SetPropertyDescriptor(ErrorDetail descriptor)
		{
			propertyDescriptor = descriptor;
		}

		/// <summary>
		/// Picks the grid object: Bu() itself when its CUK is set, otherwise its CUj; null when the
		/// descriptor or Bu() is null.
		/// </summary>
		private IGridObject GetGridObject()
		{
			if (GetPropertyDescriptor()?.Bu() != null)
			{
				if (GetPropertyDescriptor().Bu().CUK != null)
				{
					return GetPropertyDescriptor().Bu();
				}
				return GetPropertyDescriptor().Bu().CUj;
			}
			return null;
		}

		/// <summary>
		/// Delegates only when the stored descriptor implements IRuleOverride; otherwise returns
		/// null.
		/// </summary>
		public override string GetDefaultValueOverrideFor(ErrorDetail descriptor)
		{
			return (GetPropertyDescriptor() as IRuleOverride)?.GetDefaultValueOverrideForRuleProperty(descriptor);
		}

		public string? ErrorListObjectType
		{
			get
			{
				return this.GetGridObject()?.GetGridObjectClassName();
			}
		}

		public string? ErrorListObjectName
		{
			get
			{
				return this.GetGridObject()?.GetGridObjectInstanceName();
			}
		}

		public string? PropertyNamePrefix
		{
			get
			{
				return this.GetPropertyDescriptor()?.DisplayName;
			}
		}
	}
}
