/*
 * Builds element queues from point lists, exposes a run space only when a condition holds, and
 * reads itself from XML by reusing the container's record or creating and binding a new one before
 * reading children.
 */
using ItemReader = Displays.ModelReader;
namespace Curves
{
	internal class DecoratorRecord : global::ReplenishmentPolicies.ChartElement, global::EntityBehaviors.IContextBinder, global::Layout.IRunSpaceHolder
	{
		public DecoratorRecord(global::App.Facility.FacilityModel container, global::Display.IGridUpdateHandler gridUpdateHandler) : base(container, gridUpdateHandler)
		{
		}

		public override global::ReplenishmentPolicies.ElementQueue CreateQueue(System.Collections.Generic.List<AldaLix.Vector3> points, bool insert)
		{
			// The new queue takes the given points and this element as its owner.
			return this.A<global::ReplenishmentPolicies.ElementQueue>(new global::ReplenishmentPolicies.ElementQueue(points, (global::ReplenishmentPolicies.ChartElement)this), insert);
		}

		public global::App.Facility.ObjectRunSpace ObjectRunSpace
		{
			get
			{
				// Otherwise null, so callers must handle a missing run space.
				if (ar().DG())
				{
					return ar().dim.bSA.O();
				}
				return null;
			}
		}

		public static DecoratorRecord ReadFromXml(System.Xml.XmlReader reader, ItemReader itemReader, global::App.Facility.FacilityModel container)
		{
			// Other element names return null without reading anything.
			if (reader.Name == GraphicsElement)
			{
				DecoratorRecord record = container.ck() as DecoratorRecord;
				if (record == null)
				{
					// Created with no grid update handler.
					record = new DecoratorRecord(container, null);
					container.B((global::EntityBehaviors.IContextBinder)record);
				}
				((global::Charts.GraphicsGroup)record).ReadChildrenFromXml(reader, itemReader);
				return record;
			}
			return null;
		}

		public static string ElementName = "Dashboard";
	}
}
