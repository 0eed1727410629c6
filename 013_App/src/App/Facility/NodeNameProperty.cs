/*
 * Narrows an object-name property to transfer nodes: every overload funnels into A with no element
 * run space, and any result that is not a TransferNode comes back as null.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::App.Containers;
using global::App.Elements;
using global::App.Model;
using global::App.Properties;
using global::AutoCompleteProviders;


#pragma warning disable CS1591, SA1200, SA1649, SA1402, SA1600
#nullable enable

namespace App.Facility
{
	internal class NodeNameProperty : ObjectNameProperty
	{
		public NodeNameProperty(ContainerElement container, TableRow row)
			: base(container, row)
		{
		}

		public TransferNode? Invoke(IRunSpaceContext context, ObjectRunSpace runSpace)
		{
			// Passes -1 as the index when the caller gives none.
			return this.Invoke(context, runSpace, -1);
		}

		public TransferNode? Invoke(IRunSpaceContext context, ObjectRunSpace runSpace, int index)
		{
			// The null is typed as ElementRunSpace for the call to A; the as-cast returns null
			// instead of throwing when A yields another type.
			return this.A(context, runSpace, (ElementRunSpace?)null, index) as TransferNode;
		}

		/// <summary>
		/// Same result as the indexed Invoke.
		/// </summary>
		public TransferNode? GetNode(IRunSpaceContext context, ObjectRunSpace runSpace, int index) => this.Invoke(context, runSpace, index);
	}
}
#pragma warning restore CS1591, SA1200, SA1649, SA1402, SA1600
