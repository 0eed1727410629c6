/*
 * Exposes a link's runtime shape through ILinkRuntimeData. Interior vertices come from its network
 * element, the endpoints from its start and end nodes, and the width from its minimum size.
 */
using System.Collections.Generic;
using App.Containers;
using GalteZa;
using ValueProviders;

namespace App.Properties
{
	class LinkRuntimeData : FacilityRuntimeData, ILinkRuntimeData
	{
		#region Constructors
		readonly LinkRuntime _link;

		public LinkRuntimeData(LinkRuntime link)
			: base(link)
		{
			_link = link;
		}
		#endregion

		public IEnumerable<FacilityLocation> InteriorVertices
		{
			get
			{
				// This yields nothing when the element is not a NetworkLink or has no interior
				// points.
				if (_link.MyElementInstance is NetworkLink eInst && eInst.InteriorPoints != null)
				{
					foreach (var p in eInst.InteriorPoints)
					{
						yield return (FacilityLocation)p;
					}
				}
			}
		}

		public INodeRuntimeData Begin
		{
			get
			{
				return _link.StartNode().EvaluateSizeIndex();
			}
		}

		public INodeRuntimeData End
		{
			get
			{
				return _link.EndNode().EvaluateSizeIndex();
			}
		}

		public double Width
		{
			get
			{
				return _link.GetMinimumSize();
			}
		}
	}
}
