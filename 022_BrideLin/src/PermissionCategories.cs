/*
 * Links permissions to categories through an attribute on each PermissionEnum field and builds
 * lookup tables from it at type load. Category reads the attribute by reflection, and Assignable
 * is true only when a category is present. ByCategory and AllAssignable run these checks over
 * every enum value once, in static initializers, and keep each list sorted by permission name.
 * GetDisplayName reads a category's Display attribute name.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;


namespace BrideLin
{
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class PermissionCategoryAttribute : System.Attribute
	{
		public readonly PermissionCategoryEnum cat;

		public PermissionCategoryAttribute(PermissionCategoryEnum cat)
		{
			this.cat = cat;
		}
	}

	public static class PermissionCategories
	{
		public static string GetDisplayName(this PermissionCategoryEnum @this)
		{
			// Enum.GetName returns null for a value with no named member, and GetField then
			// throws, so only defined enum values are supported.
			var memInfo = typeof(PermissionCategoryEnum).GetField(System.Enum.GetName(typeof(PermissionCategoryEnum), @this));

            return memInfo.GetCustomAttribute<DisplayAttribute>()?.GetName();
		}
	}

    public static class Permissions
    {
		/// <summary>
		/// Every category value gets a key, including ones that no permission is tagged with; those
		/// map to an empty list.
		/// </summary>
		public static readonly System.Collections.Generic.Dictionary<PermissionCategoryEnum, System.Collections.Generic.IEnumerable<PermissionEnum>> ByCategory
			= System.Linq.Enumerable.Aggregate(System.Linq.Enumerable.Select(System.Linq.Enumerable.AsEnumerable(System.Linq.Enumerable.Cast<PermissionCategoryEnum>(System.Enum.GetValues(typeof(PermissionCategoryEnum)))), permCat => (cat: permCat, perms: System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(System.Linq.Enumerable.Cast<PermissionEnum>(System.Enum.GetValues(typeof(PermissionEnum))), perm => Category(perm) == permCat), perm => perm.ToString())))), new System.Collections.Generic.Dictionary<PermissionCategoryEnum, System.Collections.Generic.IEnumerable<PermissionEnum>>(), (System.Collections.Generic.Dictionary<PermissionCategoryEnum, System.Collections.Generic.IEnumerable<PermissionEnum>> dict, (PermissionCategoryEnum cat, System.Collections.Generic.List<PermissionEnum> perms) pair) =>
			{
			    dict[pair.cat] = pair.perms;
			    return dict;
			});

		/// <summary>
		/// Holds only permissions that carry a category attribute, sorted by their names.
		/// </summary>
		public static readonly System.Collections.Generic.IEnumerable<PermissionEnum> AllAssignable
			= System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(System.Linq.Enumerable.AsEnumerable(System.Linq.Enumerable.Cast<PermissionEnum>(System.Enum.GetValues(typeof(PermissionEnum)))), perm => Assignable(perm)), perm => perm.ToString()));

        /// <summary>
        /// Builds a new array on every read, so a caller may change it without affecting others.
        /// </summary>
        public static PermissionEnum[] Special => new[]
        {
            PermissionEnum.AlwaysAvailable,
            PermissionEnum.IsBootstrapUser
        };

        public static PermissionCategoryEnum? Category(this PermissionEnum @this)
		{
			var memInfo = typeof(PermissionEnum).GetField(System.Enum.GetName(typeof(PermissionEnum), @this));
			var catAttr = memInfo.GetCustomAttribute<PermissionCategoryAttribute>();

			return catAttr?.cat;
		}

		public static bool Assignable(this PermissionEnum @this)
		{
			return Category(@this).HasValue;
		}
	}
}
