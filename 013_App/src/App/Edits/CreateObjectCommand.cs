/*
 * Inserts a new node into an existing link as an undoable step, splitting the link in two. The
 * constructor splits the link's interior points at splitIndex. Do creates or restores the node and
 * a second link from the node to the old end, then moves the original link's end to the node and
 * trims its points. Undo reverses this and keeps removal records so that a redo restores the same
 * objects, and Dispose releases those records.
 */
using App.Containers;
using App.Facility;
using App.Inventory;
using App.Support2;
using Commands;
using Engine;
using Dorvetec.DorvetecEnums;
using AldaLix;
using System;
using System.Linq;
using App.Links;

namespace App.Edits
{
    internal class CreateObjectCommand : IUndoableAction, IDisposable
    {
        private readonly FacilityModel model;

        private readonly NodeObject nodeDefinition;

        private readonly NetworkLink link;

        private readonly Vector3 location;

        private readonly Location2[] firstPoints;

        private readonly Location2[] secondPoints;

        /// <summary>
        /// Snapshot of the interior points taken before any change and written back on Undo.
        /// </summary>
        private readonly Location2[] originalPoints;

        private FacilityNode node;

        private NetworkLink newLink;

        private FacilityModel.RemovalRecord nodeRemoval;

        private FacilityModel.RemovalRecord linkRemoval;

        /// <summary>
        /// State returned by the link's A call when its nodes change; it is passed back in on the
        /// next call in either direction.
        /// </summary>
        private object swapState;

        public CreateObjectCommand(FacilityModel model, NodeObject nodeDefinition, NetworkLink link, Vector3 location, int splitIndex)
        {
            this.model = model;
            this.nodeDefinition = nodeDefinition;
            this.link = link;
            this.location = location;
            if (this.link.InteriorPoints != null)
            {
                this.originalPoints = new Location2[this.link.InteriorPoints.Length];
                // Copying into a new array keeps this snapshot independent of later edits to the
                // link's own array.
                Array.Copy(this.link.InteriorPoints, this.originalPoints, this.link.InteriorPoints.Length);
            }
            NetworkLink sourceLink = this.link;
            Location2[] firstPart;
            if (sourceLink == null)
            {
                firstPart = null;
            }
            else
            {
                Location2[] points = sourceLink.InteriorPoints;
                if (points == null)
                {
                    firstPart = null;
                }
                else
                {
                    // The first part takes min(splitIndex, length) points and the second part
                    // skips the same count. With 5 points and splitIndex 2, the parts hold 2 and 3
                    // points; with splitIndex 9, the first holds all 5 and the second is empty. A
                    // null InteriorPoints leaves both parts null.
                    firstPart = points.Take(Math.Min(splitIndex, this.link.InteriorPoints.Length)).ToArray();
                }
            }
            this.firstPoints = firstPart;
            NetworkLink sourceLink2 = this.link;
            Location2[] secondPart;
            if (sourceLink2 == null)
            {
                secondPart = null;
            }
            else
            {
                Location2[] points2 = sourceLink2.InteriorPoints;
                if (points2 == null)
                {
                    secondPart = null;
                }
                else
                {
                    secondPart = points2.Skip(Math.Min(splitIndex, this.link.InteriorPoints.Length)).ToArray();
                }
            }
            this.secondPoints = secondPart;
        }

        public void Do()
        {
            // A removal record exists only after an Undo, so its presence marks a redo that
            // restores the earlier node.
            if (this.nodeRemoval != null)
            {
                this.node = (this.model.RestoreObjectInstance(this.nodeRemoval) as FacilityNode);
            }
            else
            {
                this.node = (this.model.A(this.nodeDefinition, ElementScope.Public, new Location2(this.location.x, this.location.y, this.location.z), (AttachedObjectType)null) as FacilityNode);
            }
            if (this.linkRemoval != null)
            {
                this.newLink = (this.model.RestoreObjectInstance(this.linkRemoval) as NetworkLink);
            }
            else
            {
                // The new link runs from the new node to the original link's end node and takes a
                // unique name derived from the original's name.
                this.newLink = this.model.AddConnector(this.link.definition as LinkElement, this.node, this.link.EndNode, ElementScope.Public, null);
                this.newLink.InstanceName = this.model.GetUniqueName(this.link.InstanceName);
                this.link.AddInstance(this.newLink);
                // The new link gets the second part of the points, and the linked elements are
                // then told about it.
                this.newLink.A(this.secondPoints);
                var linkedElements = this.link.LinkedElementsWithRunSpace(true);
                foreach (NetworkElementInstance element in linkedElements)
                {
                    element.OnLinkAdded(this.newLink);
                }
            }
            // From here the original link ends at the new node and keeps only the points before
            // the split.
            this.swapState = this.link.A(this.link.BeginNode, this.node, this.swapState, false);
            this.link.A(this.firstPoints);
        }

        public void Undo()
        {
            this.link.A(this.originalPoints);
            // The end goes back to the new link's end node, which is the original end, before the
            // new link and the node are removed.
            this.swapState = this.link.A(this.link.BeginNode, this.newLink.EndNode, this.swapState, false);
            this.linkRemoval = this.model.RemoveLink(this.newLink, LinkRemovalMode.KeepNodes);
            this.nodeRemoval = this.model.RemoveObjectInstance(this.node);
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.InsertNodeIntoLink(), this.nodeDefinition.Name, (object)this.link.InstanceName);
        }

        public void Dispose()
        {
            this.nodeRemoval?.DoneWithObjects();
            this.linkRemoval?.DoneWithObjects();
        }
    }
}
