/*
 * A grid row holding an enum value. Its reported ValueType is the concrete enum type given at
 * construction rather than System.Enum.
 */
using System;
using ValueProviders;

namespace PropertyGrid
{
	internal class EnumGridProperty : GridPropertyBase<Enum>
	{
		public EnumGridProperty(Func<Enum> getter, Action<Enum> setter, Func<string[]> displayedValuesNeeded, Type enumType) : base(getter, setter, displayedValuesNeeded)
		{
			this.enumType = enumType;
		}

		public override Type ValueType
		{
			get
			{
				return this.enumType;
			}
		}

		private readonly Type enumType;
	}
}
