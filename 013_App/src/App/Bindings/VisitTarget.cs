/*
 * Names what a pickup visit is aimed at: either one transporter or a group reference. Name,
 * location and description each try the transporter first, then a bound group, and otherwise
 * return an empty string.
 */
using App.Containers;
using App.Elements;
using App.Transporters;
using App.Expressions2;
namespace App.Bindings
{
	internal struct VisitTarget
	{
		private readonly TransporterRunSpace transporter;

		private readonly ListReference2 group;

		/// <summary>
		/// The default value of the struct, with every field defaulted. NodeRidePickupVisit.Reset
		/// stores it to clear a target.
		/// </summary>
		public static readonly VisitTarget Empty;

		public VisitTarget(TransporterRunSpace transporterRunSpace)
		{
			this.transporter = transporterRunSpace;
			this.group = ListReference2.Empty;
		}

		/// <summary>
		/// With a group target the transporter is null, so HasEntity returns false and the name
		/// methods fall through to the group.
		/// </summary>
		public VisitTarget(ListReference2 list)
		{
			this.transporter = null;
			this.group = list;
		}

		public TransporterRunSpace Entity
		{
			get
			{
				return this.transporter;
			}
		}

		public  bool HasEntity()
		{
			return this.transporter != null;
		}

		public  ListReference2 GetGroup()
		{
			return this.group;
		}

		public  bool HasGroupMembers()
		{
			return !this.group.IsUnbound();
		}

		public  string GetName()
		{
			if (this.transporter != null)
			{
				return this.transporter.HierarchicalName;
			}
			if (!this.group.IsUnbound())
			{
				return this.group.Name();
			}
			return string.Empty;
		}

		public  string GetLocationName()
		{
			if (this.transporter != null)
			{
				// Uses the transporter's hierarchical display name, while GetName uses
				// HierarchicalName.
				return ((ElementRunSpace)this.transporter).GetHierarchicalDisplayName();
			}
			if (!this.group.IsUnbound())
			{
				return this.group.Name();
			}
			return string.Empty;
		}

		public  string GetDescription()
		{
			if (this.transporter != null)
			{
				return this.transporter.GetDisplayTitle();
			}
			if (!this.group.IsUnbound())
			{
				// A group whose description is blank or whitespace is described by its type name
				// instead.
				if (string.IsNullOrWhiteSpace(this.group.Description()))
				{
					return this.group.TypeName();
				}
				return this.group.Description();
			}
			return string.Empty;
		}
	}
}
