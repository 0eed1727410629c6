/*
 * Removes a node that joins two links and folds those links into one, in an undoable way. The
 * constructor does all the geometry up front. It picks the other link at the node and records the
 * kept link's original end nodes and interior points. It then builds the merged point array,
 * putting the node's own position at the join and reversing the other link's points when that link
 * runs the opposite way. Do removes the other link, moves the kept link onto the far nodes, swaps
 * in the merged points and removes the node. Undo reverses those steps in the opposite order,
 * using the removal records Do stored.
 */
using System;
using System.Linq;
using Commands;
using Engine;
using Editing;
using App.Facility;
using App.Containers;
using App.Support2;

namespace App.EditHelpers;

/// <summary>Undo behavior for removing a node that joins two links and merging the links into one.</summary>
internal class MergeNodeCommand : IUndoableAction
{
    private readonly FacilityModel facility;
    private readonly FacilityNode selected;
    private readonly NetworkLink candidateForTarget;
    private readonly NetworkLink newTarget;
    private readonly Location2[] originalPoints;
    private readonly Location2[] mergedPoints;
    private readonly FacilityNode originalBeginNode;
    private readonly FacilityNode originalEndNode;
    private readonly FacilityNode newBeginNode;
    private readonly FacilityNode newEndNode;
    private FacilityModel.RemovalRecord removedLink;
    private object originalTargetContent;
    private FacilityModel.RemovalRecord removedNode;

    /// <summary>
    /// If the node is not an end of both links in one of the four ways tested below, newBeginNode
    /// and newEndNode stay null and mergedPoints keeps only default entries.
    /// </summary>
    public MergeNodeCommand(FacilityModel facility, FacilityNode selected, NetworkLink candidateForTarget)
    {
        this.facility = facility;
        this.selected = selected;
        this.candidateForTarget = candidateForTarget;
        // The other link is the first link at the node besides candidateForTarget. LINQ First
        // throws InvalidOperationException if there is no such link, so the node needs at least
        // two links.
        newTarget = selected.EnumerateLinks().Except([candidateForTarget]).First();
        // ToArray makes a separate array, so Undo still has the kept link's old interior points
        // after Do replaces them. The value stays null when the link had none.
        originalPoints = candidateForTarget.InteriorPoints?.ToArray();
        originalBeginNode = candidateForTarget.BeginNode;
        originalEndNode = candidateForTarget.EndNode;
        // There is one slot for each interior point of both links, plus one for the node itself.
        // For example, 2 and 3 interior points give 6 slots.
        mergedPoints = new Location2[(candidateForTarget.InteriorPoints?.Length ?? 0) + (newTarget.InteriorPoints?.Length ?? 0) + 1];

        // Kept link ends at the node and the other link begins there, so the merged link runs from
        // the kept link's begin node to the other link's end node. For example, kept points [A,B]
        // and other points [C] give [A,B,node,C].
        if (ReferenceEquals(candidateForTarget.EndNode, selected) && ReferenceEquals(newTarget.BeginNode, selected))
        {
            int i = 0;
            if (candidateForTarget.InteriorPoints != null)
            {
                Array.Copy(candidateForTarget.InteriorPoints, mergedPoints, candidateForTarget.InteriorPoints.Length);
                i = candidateForTarget.InteriorPoints.Length;
            }
            mergedPoints[i] = selected.Point; // The removed node becomes an interior point
            ++i;

            if (newTarget.InteriorPoints != null)
            {
                for (int j = 0; j < newTarget.InteriorPoints.Length; ++j)
                {
                    mergedPoints[j + i] = newTarget.InteriorPoints[j];
                }
            }

            newBeginNode = candidateForTarget.BeginNode;
            newEndNode = newTarget.EndNode;
        }
        else if (ReferenceEquals(candidateForTarget.BeginNode, selected) && ReferenceEquals(newTarget.EndNode, selected))
        {
            // Kept link begins at the node and the other link ends there, so the other link's
            // points come first. The merged link runs from the other link's begin node to the kept
            // link's end node, giving [other points, node, kept points].
            int i = 0;
            if (newTarget.InteriorPoints != null)
            {
                for (int j = 0; j < newTarget.InteriorPoints.Length; ++j)
                {
                    mergedPoints[j + i] = newTarget.InteriorPoints[j];
                }
                i = newTarget.InteriorPoints.Length;
            }

            mergedPoints[i] = selected.Point; // The removed node becomes an interior point
            ++i;
            if (candidateForTarget.InteriorPoints != null)
            {
                // This overload of Array.Copy takes offsets, so the kept link's points start at
                // index i, right after the node's slot.
                Array.Copy(candidateForTarget.InteriorPoints, 0, mergedPoints, i, candidateForTarget.InteriorPoints.Length);
            }

            newBeginNode = newTarget.BeginNode;
            newEndNode = candidateForTarget.EndNode;
        }
        else if (ReferenceEquals(candidateForTarget.EndNode, selected) && ReferenceEquals(newTarget.EndNode, selected))
        {
            // Both links end at the node, so the merged link finishes at the other link's begin
            // node. For example, kept points [A] and other points [C,D] give [A,node,D,C].
            int i = 0;
            if (candidateForTarget.InteriorPoints != null)
            {
                Array.Copy(candidateForTarget.InteriorPoints, mergedPoints, candidateForTarget.InteriorPoints.Length);
                i = candidateForTarget.InteriorPoints.Length;
            }
            mergedPoints[i] = selected.Point; // The removed node becomes an interior point
            ++i;

            // The other link runs the opposite way, so its points are taken in reverse order
            if (newTarget.InteriorPoints != null)
            {
                for (int j = 0; j < newTarget.InteriorPoints.Length; ++j)
                {
                    mergedPoints[j + i] = newTarget.InteriorPoints[newTarget.InteriorPoints.Length - 1 - j];
                }
            }

            newBeginNode = candidateForTarget.BeginNode;
            newEndNode = newTarget.BeginNode;
        }
        else if (ReferenceEquals(candidateForTarget.BeginNode, selected) && ReferenceEquals(newTarget.BeginNode, selected))
        {
            // Both links begin at the node, so the merged link starts at the other link's end node
            // and the other link's points come first, reversed. For example, other points [C,D]
            // and kept points [E] give [D,C,node,E].
            int i = 0;
            // The other link runs the opposite way, so its points are taken in reverse order
            if (newTarget.InteriorPoints != null)
            {
                for (int j = 0; j < newTarget.InteriorPoints.Length; ++j)
                {
                    mergedPoints[j + i] = newTarget.InteriorPoints[newTarget.InteriorPoints.Length - 1 - j];
                }
                i = newTarget.InteriorPoints.Length;
            }

            mergedPoints[i] = selected.Point; // The removed node becomes an interior point
            ++i;
            if (candidateForTarget.InteriorPoints != null)
            {
                Array.Copy(candidateForTarget.InteriorPoints, 0, mergedPoints, i, candidateForTarget.InteriorPoints.Length);
            }

            newBeginNode = newTarget.EndNode;
            newEndNode = candidateForTarget.EndNode;
        }
    }

    public void Do()
    {
        // The other link goes first, with KeepNodes, so its far node survives and can become an
        // end of the kept link. The returned record is what Undo restores.
        removedLink = facility.RemoveLink(newTarget, LinkRemovalMode.KeepNodes);
        // SetEndNodes takes the content returned by the previous call and returns what the next
        // call must pass back. On the first Do that content is null.
        originalTargetContent = candidateForTarget.SetEndNodes(newBeginNode, newEndNode, originalTargetContent, false);
        candidateForTarget.SetInteriorPoints(mergedPoints);
        // The node is removed only after the other link is gone and the kept link has been moved
        // off it.
        removedNode = facility.RemoveObjectInstance(selected);
    }

    public void Undo()
    {
        // Undo runs Do's steps backward. The node comes back before the kept link is reattached to
        // it, and the other link is restored last, once both of its nodes exist again.
        facility.RestoreObjectInstance(removedNode);
        candidateForTarget.SetInteriorPoints(originalPoints);
        originalTargetContent = candidateForTarget.SetEndNodes(originalBeginNode, originalEndNode, originalTargetContent, false);
        facility.RestoreObjectInstance(removedLink);
    }

    public override string ToString()
    {
        // Argument 0 is the removed node, argument 1 the link that is removed, and argument 2 the
        // link that is kept.
        return string.Format(LocalizedStrings.RemoveNodeAndKeepLink(), selected.InstanceName, newTarget.InstanceName, candidateForTarget.InstanceName);
    }
}
