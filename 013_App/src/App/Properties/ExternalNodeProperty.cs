/*
 * Holds the text naming an external node and, after CompileValue, a reference to the matching node
 * in the model's Nodes. StringValue shows the resolved node's current name, and falls back to the
 * stored text HXJ when nothing is resolved. GetValueCore uses the resolved node's elementIndex to
 * pick a run space. A nested descriptor connects the property grid to HXJ through GetStoredValue
 * and SetStoredValue, and can create, remove and restore nodes from the grid's edit list.
 */
using System;
using System.Linq;
using AddInContexts;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Model;
using AutoCompleteProviders;
using Csv;
using Engine;
using PropertyGrid;
using ValueProviders;

namespace App.Properties
{
	/// <summary>
	/// When referencing a named external node, this serves as the string and the actual reference to
	/// the node in the model.
	/// </summary>
	internal class ExternalNodeProperty : PropertyInstance, IGridItemProvider
	{
		/// <summary>
		/// Set only by CompileValue when a name matches. It stays null when nothing matches.
		/// </summary>
		private ExternalNode referencedNode;
		///////////////////////////////////////////
		public ExternalNodeProperty (ExternalNodePropertyDefinition owner, TableRow valSource):
			base(owner, valSource)
		{}
		//////////////////////////////////////////
		public override string StringValue
		{
			get
			{
				// Once the reference is resolved, a rename of the node shows here without
				// recompiling.
				if (referencedNode != null)
					return referencedNode.InstanceName;
				else
					return HXJ;
			}
			set
			{
				HXJ=value;
			}
		}
		/////////////////////////////////////////
		public override object GetNativeObject()
		{
			// should be the same as the name of the object it references
			if (referencedNode!=null)
				return referencedNode.InstanceName;
			else
				return Bv().NullString;
		}
		///////////////
		public override string CompileValue()
		{
			bc();
			// Cleared before any early return, so an empty or unmatched value never keeps a node
			// from an earlier compile.
			referencedNode=null;
			string val=o(HXF);
			// For an empty value, an error string is returned only when the definition marks the
			// value required. A null return means success.
			if (n(null))
			{
				if (Bv().RequiredValue)
					return ResourceStrings.MC();
				else
					return null;
			}
			// When A returns true, compile succeeds but referencedNode is left null.
			if (A<ExternalNodePropertyDefinition>(val, PropertyInstance.PropertyFlags.fbF))
				return null;
			// The first node whose name matches wins, so with duplicate names the one earlier in
			// Nodes is chosen.
			foreach (ExternalNode obj in HXm.Nodes)
			{
				if (NameComparer.a(val, obj.InstanceName))
				{
					referencedNode=obj;
					return null;
				}
			}
			// Reached when no node name matches, and referencedNode stays null.
			return ResourceStrings.EQ();
		}
		///////////////
		public override object GetObjectValue
		{
			get
			{
				return referencedNode;
			}
		}
		//////////////////////////
		protected override ExpressionValue GetValueCore(IRunSpaceContext context, ObjectRunSpace runSpace, ElementRunSpace inModel, ElementRunSpace tmIM, bool forCompletion)
		{
			ObjectRunSpace exp=runSpace;
			// A may replace exp through ref, so the index is looked up in exp's run spaces rather
			// than in runSpace's.
			ExternalNodeProperty obj=A(context, runSpace, ref exp) as ExternalNodeProperty;
			if (obj!=null && obj.referencedNode!=null)
				return (ElementRunSpace)exp.ReservedNodeRunSpaces[obj.referencedNode.elementIndex];

			return new ExpressionValue((ElementRunSpace)null);
		}

		// IGrid methods
		public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet type)
		{
			return new PropertyGridItem(Bv().Name, Bv().GetCategory(type), HXJ, b(type), Dorvetec.PropertyGridFeel.editlist,
				Bv().GetDisplayName(type), Bv().GetDescription(type, false), new ObjectReferenceDescriptor(this,GetStoredValue,SetStoredValue));
		}
		////////////////////////
		/// <summary>
		/// Called for changes in the referenced object. If the referenced node's type has changed,
		/// the value is reset to the default value.
		/// </summary>
		public override void UpdateForParentObjectTransferPointChange(ExternalNode theObject, ChangeKind change)
		{
			// Only a type change of the referenced node resets the value. Other change kinds just
			// pass to the base.
			if (theObject == referencedNode && change == ChangeKind.transferNodeTypeChanged)
			{
				I(null);
			}
			base.UpdateForParentObjectTransferPointChange(theObject, change);
		}

		private string GetStoredValue()
		{
			return HXJ;
		}
		private void SetStoredValue(string nVal)
		{
			HXJ=nVal;
		}
		///////////////////////
		private class ObjectReferenceDescriptor : ReferencePropertyItem<string>, IObjectCreator
		{
			private ExternalNodeProperty owner;
			public ObjectReferenceDescriptor(ExternalNodeProperty owner, Func<string> getter, Action<string> setter):
				base(owner, getter, setter)
			{
				this.owner=owner;
			}
			//////////////////////
			private FacilityModel Facility()
			{
				return owner.HXm;
			}
			private FacilityNode OwnerNode()
			{
				return owner.BW().dvn as FacilityNode;
			}
			//////////
			#region IObjectCreator Members
			public string CreationType
			{
				get
				{
					return ResourceStrings.PZ();
				}
			}

			public string CreateObjectForProperty(string initialName)
			{
				string sCat = null;
				// An empty name takes NextName. A name that fails IsValidIdentifier is replaced by
				// GetUniqueName's result for it.
				if (string.IsNullOrEmpty(initialName))
					initialName = NextName;
				else if (!Facility().IsValidIdentifier(initialName, ref sCat))
					initialName = Facility().GetUniqueName(initialName);

				ExternalNode node = Facility().AddNode();
				node.InstanceName = initialName;

				// Without an owning facility node, the new node keeps the location and class that
				// AddNode gave it.
				if (OwnerNode() != null)
				{
					node.SetLocation(OwnerNode().GRb);
					node.GetNodeClassProperty().HXJ = OwnerNode().dVy.Name;
				}

				return initialName;
			}

			public string NextName
			{
				get
				{
					if (OwnerNode() != null)
						return Facility().GetUniqueName(OwnerNode().InstanceName.Replace('@', '_'), false);
					else
						return Facility().GetUniqueName("ExternalNode");
				}
			}

			public object ObjectReferenced
			{
				get
				{
					return owner.referencedNode;
				}
			}

			public object RemoveObjectForProperty(string oName)
			{
				// 'oName' is the node name that was created by CreateObjectForProperty
				ExternalNode ex = Facility().GetObjects().FirstOrDefault(obj => NameComparer.a(obj.InstanceName, oName));

				if (ex != null)
					return Facility().DestroyElement(ex, true);
				return null;
			}

			public string RestoreObjectForProperty(string initialName, object oRemoved)
			{
				if (oRemoved != null)
				{
					// The cast uses as, so an oRemoved of another type reaches RestoreNode as
					// null.
					ExternalNode node = Facility().RestoreNode(oRemoved as FacilityModel.NodeUndo);
					if (node != null)
						return node.InstanceName;
				}

				return null;
			}

			public bool CanCreate
			{
				get
				{
					return this.Facility() != null;
				}
			}

			public ElementDefinitionBase ValidatingDefinition
			{
				get { return null; }
			}
			#endregion
		}
	}
}
