/*
 * On the first read of AllEnumTypes, scans this assembly for every enum type without
 * DontListAsAvailableForPropertyAttribute and caches that array in a Lazy. Later reads return the
 * same cached array without scanning again.
 */
using System;
using System.Linq;

namespace Dorvetec.DorvetecEnums
{
	internal class DontListAsAvailableForPropertyAttribute : Attribute { }

	public static class DorvetecDefaultEnums
	{
		public static Type[] AllEnumTypes
		{
			get
			{
				return _lazyTypeArray.Value;
			}
		}
		static readonly Lazy<Type[]> _lazyTypeArray;
		static DorvetecDefaultEnums()
		{
			_lazyTypeArray = new Lazy<Type[]>(() =>
			{
				var availEnums = typeof(DorvetecDefaultEnums).Assembly.GetTypes().Where(t =>
				{
					if (!t.IsEnum)
						return false;
					var atts = t.GetCustomAttributes(typeof(DontListAsAvailableForPropertyAttribute), true);
					return atts == null || atts.Length == 0;
				});
				return availEnums.ToArray();
			}
			);
		}
	}
}
