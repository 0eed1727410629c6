/*
 * Keeps one or more display controllers for each object held in a queue entity, and moves them to
 * path or point positions each time PlaceInsertedObjects runs. The animations map owns those
 * displays. Each pass first marks every existing display as unused. The chosen placement routine
 * then fetches displays through GetOrCreateDisplay, which reuses them from the front of each
 * object's list and appends new ones when needed, and each placement strikes one unused mark.
 * Displays still marked afterwards are cleared from the end of their lists, so an object ends up
 * with one display per time it was placed. In keep-in-place point mode, placedSlots remembers
 * which object filled which location, so objects keep their slot between passes.
 */
using App.Properties;
using static App.Drawing.QueueShape;
using App.Facility;
using App.Tokens;
using AgentModel;
using App.Memory;
using Engine;
using AgentPopulations;
using App.Model2;
using App.ModelHelper;
using AldaLix;
using System;
using System.Collections.Generic;
using System.Linq;
using Displays;

namespace Presentation
{
    class ObjectPlacer
    {
        /// <summary>
        /// Object placed at each location index in the last keep-in-place pass, with null for an
        /// empty slot. Its length follows that pass's location count, and it is read back as the
        /// starting layout of the next such pass. Other modes and ReleaseAll leave it untouched.
        /// </summary>
        private ObjectRunSpace[] placedSlots;

        /// <summary>
        /// Requires an ObjectView as context; with a null queue or any other context it returns
        /// before touching any display. A path uses destination and spacing only when locations is
        /// null, and every position is divided by unitScaleFactor before it is applied.
        /// </summary>
        public void PlaceInsertedObjects(Entity2 queue, List<Vector3> locations, List<Vector3> directions, Vector3 unitScaleFactor, Vector3 destination, Vector3 spacing, AlignmentType alignmentType, Options options, ChangeKind context, IDisplayTransform orientationRoot, PlacementContext placementContext, Predicate<ObjectRunSpace> hideObjectPred, Func<ObjectRunSpace, DoubleVector3, Quaternion?> orientationFunc)
        {
            if (queue == null) return;
            if (!(context is ObjectView s_context)) return;
            // One entry per existing display, not per object: an object with three displays is
            // listed three times, so each placement that strikes one occurrence keeps exactly one
            // display alive.
            List<ObjectRunSpace> unused = new List<ObjectRunSpace>();
            foreach (KeyValuePair<ObjectRunSpace, List<DisplayController>> item in animations)
            {
                for (int i = 0; i < item.Value.Count; i++)
                {
                    unused.Add(item.Key);
                }
            }

            List<ObjectRunSpace> inserted = new List<ObjectRunSpace>();
            queue.AddInsertedObjectsToList(inserted);
            if (hideObjectPred != null)
            {
                // Hidden objects are dropped here, so they get no placement; their displays stay
                // marked unused and are cleared below.
                inserted.RemoveAll(hideObjectPred);
            }

            ObjectRunSpace animatedObject = queue.GetRunSpace() as ObjectRunSpace;
            // Any alignment value other than these four places nothing, which leaves every display
            // marked unused and therefore cleared.
            if (alignmentType == AlignmentType.None || alignmentType == AlignmentType.Inline)
            {
                PlaceAlongPath(animatedObject, inserted, locations, directions, unitScaleFactor, destination, spacing, alignmentType, unused, s_context, orientationRoot, placementContext, orientationFunc);
            }
            else if (alignmentType == AlignmentType.Point || alignmentType == AlignmentType.OrientedPoint)
            {
                // Only the point modes honour KeepInPlace; the path modes lay objects out in the
                // order they were collected.
                if ((options & Options.KeepInPlace) == Options.KeepInPlace)
                {
                    PlaceAtPointsKeepingSlots(animatedObject, inserted, locations, directions, unitScaleFactor, alignmentType, unused, s_context, orientationRoot, placementContext, orientationFunc);
                }
                else
                {
                    PlaceAtPoints(animatedObject, inserted, locations, directions, unitScaleFactor, alignmentType, unused, s_context, orientationRoot, placementContext, orientationFunc);
                }
            }

            // Removal works from the tail because GetOrCreateDisplay hands out displays from index
            // 0 upward, so the used ones sit at the front. Example: an object with three displays
            // placed once leaves two marks here, which clear and drop its second and third
            // displays. Once a list is empty, the object's map entry is removed too.
            foreach (ObjectRunSpace obj in unused)
            {
                List<DisplayController> visuals = animations[obj];
                visuals[visuals.Count - 1].ClearGraphics();
                visuals.RemoveAt(visuals.Count - 1);
                if (visuals.Count == 0)
                {
                    animations.Remove(obj);
                }
            }
        }

        private void PlaceAlongPath(ObjectRunSpace animatedObject, IEnumerable<ObjectRunSpace> items, List<Vector3> locations, List<Vector3> directions, Vector3 unitScaleFactor, Vector3 destination, Vector3 spacing, AlignmentType alignmentType, List<ObjectRunSpace> unused, ChangeKind s_context, IDisplayTransform orientationRoot, PlacementContext ani, Func<ObjectRunSpace, DoubleVector3, Quaternion?> orientationFunc)
        {
            // Counts the displays handed out per object in this pass; because it starts empty,
            // each pass reuses an object's displays from index 0.
            var cellIndexes = new Dictionary<ObjectRunSpace, int>();
            // Explicit locations take priority over the walker built from destination and spacing.
            PathWalker oLoc = null;
            if (locations != null)
                oLoc = new PathWalker(locations, false);
            else
                oLoc = new PathWalker(destination, spacing, false);

            foreach (ObjectRunSpace itemToAnimate in items)
            {
                if (itemToAnimate == null)
                    continue;

                // Each object advances the walker by its own maximum size, so larger objects take
                // more of the path. A null result ends the method, and the objects not yet reached
                // keep their unused marks and lose their displays.
                var locAndOrient = oLoc.StepTo(itemToAnimate.GetMaximumSize());
                if (locAndOrient == null) return;

                var anim = GetOrCreateDisplay(animatedObject, itemToAnimate, cellIndexes, s_context as ObjectView, orientationRoot);
                // Without a top group the display is neither moved nor turned, but it is still
                // reconfigured and marked used below.
                if (anim.GetTopGroup() != null)
                {
                    //Set the position.
                    anim.GetTopGroup().MoveTo(locAndOrient.Value.GetPosition() / unitScaleFactor);


                    //Set the Orientation

                    //if we have a custom Orientation function then use that
                    Quaternion? orient = default;
                    // The custom function receives the east axis for None and, for Inline, the
                    // path direction at this step.
                    if (orientationFunc != null)
                    {
                        Vector3 direction = Vector3.UNIT_X;
                        switch (alignmentType)
                        {
                            case AlignmentType.None:
                                direction = Vector3.UNIT_X;
                                break;
                            case AlignmentType.Inline:
                                direction = locAndOrient.Value.GetDirection();
                                break;
                            case AlignmentType.Point:
                            case AlignmentType.OrientedPoint:
                            default:
                                break;
                        }

                        orient = orientationFunc?.Invoke(itemToAnimate, new DoubleVector3(direction));

                    }

                    // Premultiplying by the inverse of the root's world orientation turns the
                    // function's world-space answer into one relative to the parent, so the
                    // parent's rotation is not applied twice. With no root, the identity leaves
                    // the answer unchanged.
                    if (orient != null)
                    {
                        //make orientation relative to the parent
                        Quaternion rootOrientation = orientationRoot != null ? orientationRoot.WorldOrientation : Quaternion.IDENTITY;
                        Quaternion invRootOrientation = rootOrientation.Inverse();
                        anim.GetTopGroup().SetDirection(invRootOrientation * orient.Value);
                    }
                    else
                    {
                        // Without a custom result, None faces the east axis upright and Inline
                        // takes the walker's orientation at this point on the path.
                        switch (alignmentType)
                        {
                            case AlignmentType.None:
                                anim.GetTopGroup().SetDirection(Quaternion.UprightOrientationFromDirection(Vector3.UNIT_X));//always pointing east
                                break;
                            case AlignmentType.Inline:
                                anim.GetTopGroup().SetDirection(locAndOrient.Value.GetOrientation());
                                break;
                            case AlignmentType.Point:
                            case AlignmentType.OrientedPoint:
                            default:
                                break;
                        }
                    }
                }

                // Reconfigure runs for every placed object, including those whose display has no
                // top group.
                anim.Reconfigure(s_context.Htr, s_context, unitScaleFactor, null, orientationRoot, animatedObject, ani);

                // Strikes one occurrence of the object, which keeps one of its displays from being
                // cleared.
                unused.Remove(itemToAnimate);
            }
        }

        /// <summary>
        /// Shared by both point modes for an object placed at a known index. Point aims every
        /// object along the first direction, OrientedPoint uses the direction at the object's own
        /// index, and a missing or zero-length direction falls back to the east axis.
        /// </summary>
        private void ApplyPointPlacement(DisplayController animatedLoad, AlignmentType alignmentType, Vector3 position, List<Vector3> directions, int index, Vector3 unitScaleFactor, ObjectRunSpace itemToAnimate, IDisplayTransform orientationRoot, Func<ObjectRunSpace, DoubleVector3, Quaternion?> orientationFunc)
        {
            //Set the position.
            animatedLoad.GetTopGroup().MoveTo(position / unitScaleFactor);


            //Set the Orientation
            Vector3 direction = Vector3.ZERO;
            switch (alignmentType)
            {
                case AlignmentType.Point:
                    if(null!=directions && directions.Count>0)
                    {
                        direction = directions[0];
                        direction = direction.NormalisedCopy;
                    }
                    
                    break;
                case AlignmentType.OrientedPoint:
                    if (null != directions && index < directions.Count)
                    {
                        direction = directions[index];
                        direction = direction.NormalisedCopy;
                    }
                    break;
            }

            // Covers a null directions list, an index past its end, a zero vector, and any
            // alignment other than the two point cases.
            if (direction.IsZeroLength)
                direction = Vector3.UNIT_X;

            Quaternion? orient = default;
            if (orientationFunc != null)
            {
                Quaternion rootOrientation= orientationRoot != null ? orientationRoot.WorldOrientation : Quaternion.IDENTITY;
                Quaternion invRootOrientation = rootOrientation.Inverse();
                orient = orientationFunc?.Invoke(itemToAnimate, new DoubleVector3(direction));
                if(orient!=null)
                    //make orientation relative to the parent
                    orient = invRootOrientation * orient;
            }

            // Unlike the path routine, a null function result still sets an orientation here,
            // built upright from the resolved direction.
            animatedLoad.GetTopGroup().SetDirection((orient != null) ? orient.Value : Quaternion.UprightOrientationFromDirection(direction));

        }

        /// <summary>
        /// Objects take locations in order, one each. Example: with three locations and five
        /// objects, the first three non-null objects are placed and the method returns at the
        /// fourth, leaving the last two to be cleared. A null locations list puts every object at
        /// the origin, and null objects are skipped without using up a location.
        /// </summary>
        private void PlaceAtPoints(ObjectRunSpace animatedObject, IEnumerable<ObjectRunSpace> items, List<Vector3> locations, List<Vector3> directions, Vector3 unitScaleFactor, AlignmentType alignmentType, List<ObjectRunSpace> unused, ChangeKind s_context, IDisplayTransform orientationRoot, PlacementContext ani, Func<ObjectRunSpace, DoubleVector3, Quaternion?> orientationFunc)
        {
            var cellIndexes = new Dictionary<ObjectRunSpace, int>();
            int locIndex = 0;
            foreach (ObjectRunSpace item in items)
            {
                if (item == null)
                    continue;

                if (locations != null && locIndex >= locations.Count)
                    return;

                //create animation level as required
                var animLoad = GetOrCreateDisplay(animatedObject, item, cellIndexes, s_context as ObjectView, orientationRoot);

                // Set position and orientantion
                if (animLoad.GetTopGroup() != null)
                {
                    var location = Vector3.ZERO;
                    if (locations != null && locIndex < locations.Count)
                        location = locations[locIndex];
                    // The same index also selects the direction in OrientedPoint mode.
                    int index = locIndex;
                    ApplyPointPlacement(animLoad, alignmentType, location,  directions, index, unitScaleFactor, item, orientationRoot, orientationFunc);
                }

                // Animate
                animLoad.Reconfigure(s_context.Htr, s_context, unitScaleFactor, null, orientationRoot, animatedObject, ani);
                locIndex++;
                // Mark visuals as used
                unused.Remove(item);
            }
        }


        /// <summary>
        /// Keeps each object at the location index it held in the previous pass and fills freed
        /// indexes with newcomers, lowest index first. locations must not be null, because its
        /// count sizes the new slot array. Example: old slots [A, B, C] and objects [C, D, A] put A
        /// in slot 0 and C in slot 2 again, drop B, and give D the free slot 1.
        /// </summary>
        private void PlaceAtPointsKeepingSlots(ObjectRunSpace animatedObject, IEnumerable<ObjectRunSpace> items, List<Vector3> locations, List<Vector3> directions, Vector3 unitScaleFactor, AlignmentType alignmentType, List<ObjectRunSpace> unused, ChangeKind s_context, IDisplayTransform orientationRoot, PlacementContext ani, Func<ObjectRunSpace, DoubleVector3, Quaternion?> orientationFunc)
        {
            // Create visuals that are used to animate the visual and maintain their index number
            // Maintain constant mapping for each item
            var cellIndexes = new Dictionary<ObjectRunSpace, int>();


            // Fit existing animations that are in the new list into locations maintaining index mapping
            ObjectRunSpace[] lastUsed = placedSlots;
            placedSlots = new ObjectRunSpace[locations.Count];
            // Objects still waiting for a slot. Each Remove takes out one occurrence, so an object
            // listed twice but holding one slot gets a second slot from the newcomer loop.
            List<ObjectRunSpace> toGo = new List<ObjectRunSpace>(items);
            if (lastUsed != null)
            {
                for (int i = 0; i < lastUsed.Length; i++)
                {
                    ObjectRunSpace item = lastUsed[i];

                    if (toGo.Contains(item))
                    {
                        if (i < locations.Count)
                        {
                            //using existing used entry
                            var animLoad = GetOrCreateDisplay(animatedObject, item, cellIndexes, s_context as ObjectView, orientationRoot);

                            // Set position and orientantion
                            if (animLoad.GetTopGroup() != null)
                            {
                                ApplyPointPlacement(animLoad, alignmentType, locations[i], directions, i, unitScaleFactor, item, orientationRoot, orientationFunc);
                            }

                            animLoad.Reconfigure(s_context.Htr, s_context, unitScaleFactor, null, orientationRoot, animatedObject, ani);
                            // Mark visuals as used
                            unused.Remove(item);
                            // The slot is recorded even when the display has no top group.
                            placedSlots[i] = item;
                        }
                        // Removal also happens when the old index no longer exists, so such an
                        // object gets no slot in this pass and its display is cleared.
                        toGo.Remove(item);
                    }
                }
            }

            foreach (ObjectRunSpace item in toGo)
            {
                if (item == null)
                    continue;

                // Once every slot is filled, the remaining objects go unplaced and their displays
                // are cleared.
                if (placedSlots.Count(slot => slot == null) == 0)
                    return;

                var animationLevel = GetOrCreateDisplay(animatedObject, item, cellIndexes, s_context as ObjectView, orientationRoot);
                // Takes the first null slot, so newcomers fill freed indexes from the lowest one
                // up; the check above guarantees that one exists.
                int emptyEntryIndex = Array.FindIndex(placedSlots, slot => slot == null);
                if (animationLevel.GetTopGroup() != null)
                {
                    // use an empty Location and direction
                    Vector3 location = locations[emptyEntryIndex];
                    animationLevel.GetTopGroup().MoveTo(location / unitScaleFactor);

                    //Set the Orientation
                    Vector3 theDirection = Vector3.UNIT_X;
                    // Direction resolution mirrors ApplyPointPlacement but has no zero-length
                    // fallback; here the east axis is only a default passed to the custom
                    // function.
                    switch (alignmentType)
                    {
                        case AlignmentType.Point:
                            if(null!=directions && directions.Count > 0)
                            {
                                theDirection= directions[0];
                                theDirection = theDirection.NormalisedCopy;
                            }
                            break;
                        case AlignmentType.OrientedPoint:
                            if (null != directions && emptyEntryIndex < directions.Count)
                            {
                                theDirection = directions[emptyEntryIndex];
                                theDirection = theDirection.NormalisedCopy;
                            }
                            break;
                    }

                    Quaternion? orient = default;
                    if (orientationFunc != null)
                    {
                        orient = orientationFunc?.Invoke(item, new DoubleVector3(theDirection));
                    }

                    if (orient != null)
                    {
                        Quaternion rootOrientation = orientationRoot != null ? orientationRoot.WorldOrientation : Quaternion.IDENTITY;
                        Quaternion invRootOrientation = rootOrientation.Inverse();
                        animationLevel.GetTopGroup().SetDirection(invRootOrientation * orient.Value);
                    }
                    else
                    switch (alignmentType)
                    {
                        case AlignmentType.Point:
                            if (null != directions && directions.Count > 0)
                                animationLevel.GetTopGroup().SetDirection(Quaternion.UprightOrientationFromDirection(directions[0].NormalisedCopy));
                            break;
                        case AlignmentType.OrientedPoint:
                            if (null != directions && emptyEntryIndex < directions.Count)
                                animationLevel.GetTopGroup().SetDirection(Quaternion.UprightOrientationFromDirection(directions[emptyEntryIndex].NormalisedCopy));
                            break;
                    }
                }

                animationLevel.Reconfigure(s_context.Htr, s_context, unitScaleFactor, null, orientationRoot, animatedObject, ani);
                unused.Remove(item);
                placedSlots[emptyEntryIndex] = item;
            }
        }

        /// <summary>
        /// Returns the next display for item in this pass, creating the object's map entry and list
        /// on first use. Example: an object with two displays requested three times in one pass
        /// gets displays 0 and 1, then a newly appended third.
        /// </summary>
        private DisplayController GetOrCreateDisplay(ObjectRunSpace animatedObject, ObjectRunSpace item, Dictionary<ObjectRunSpace, int> cellIndexes, ObjectView context, IDisplayTransform orientationRoot)
        {
            // Locate all your current animations and its index assigned
            List<DisplayController> visualsList = null;
            if (!animations.TryGetValue(item, out visualsList)) //if no item is found in dictionary, create a new one
            {
                visualsList = new List<DisplayController>();
                animations[item] = visualsList;  //dictionary entry
            }

            // default index is 0 for the first item in the list
            int index = 0;
            // TryGetValue leaves index at 0 for an object not yet seen in this pass.
            cellIndexes.TryGetValue(item, out index);

            // Verify if the cell / visual / model has been created before, if not then create one
            DisplayController animate = null;
            // When the list is exactly as long as the handed-out count, every existing display is
            // taken and a new one is appended. The index is advanced on this branch too, so a
            // second request for the same item in one pass gets its own display.
            if (visualsList.Count == index)
            {
                // A new display is built from the object's definition and the view's settings
                // lookup; the animations map owns it until it is cleared.
                animate = new DisplayController(item.Definition as AttachedObjectType, context.Htr, context, item, orientationRoot, null, new Func<AttachedObjectType, ChartSettings>(context.GetObjectNodeFor), false);
                visualsList.Add(animate);
                index++;
                cellIndexes[item] = index;
            }
            else //take an existing enabled item for this particular index
            {
                animate = visualsList[index];
                // Update current index
                index++;
                cellIndexes[item] = index;
            }

            return animate;
        }

        /// <summary>
        /// Clears the graphics of every display and empties the map; placedSlots is not reset.
        /// </summary>
        public void ReleaseAll()
        {
            // Dispose all animations
            foreach (List<DisplayController> visuals in animations.Values)
            {
                foreach (DisplayController level in visuals)
                {
                    level.ClearGraphics();
                }
            }
            // Clear the maps
            animations.Clear();
        }

        public bool ContainsObject(IDrawingElement n)
        {
            foreach (List<DisplayController> visuals in animations.Values)
            {
                foreach (DisplayController level in visuals)
                {
                    // Casting both sides to object forces a reference comparison, so only that
                    // exact top group instance matches, whatever equality operators the types
                    // define.
                    if ((object)level.GetTopGroup() == (object)n)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The direct cast requires n to be an ObjectRunSpace. An object with its own map entry
        /// answers with the top group of its first display. Otherwise every display is asked to
        /// find a nested display for n, and the first hit in the map's enumeration order is
        /// returned.
        /// </summary>
        internal IDrawingElement FindNodeFor(Agent2 n)
        {
            List<DisplayController> visuals = null;
            if (animations.TryGetValue((ObjectRunSpace)n, out visuals)) { return visuals[0].GetTopGroup(); }

            foreach (var kvp in animations)
            {
                foreach (var level in kvp.Value)
                {
                    var ret = level.FindDisplayForAgent(n);
                    if (ret != null)
                    {
                        return ret;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Deferred LINQ: the displays are gathered only when the sequence is enumerated, so it
        /// reflects the map at that moment rather than at the call.
        /// </summary>
        public IEnumerable<IDrawingElement> EnumerateNodes() { return animations.Values.SelectMany(visuals => visuals.SelectMany(level => level.GetTopLevelDisplays())); }

        /// <summary>
        /// Each object's displays in hand-out order. After a placement pass, a list holds one
        /// display per time the object was placed, and an entry is dropped once its list empties.
        /// </summary>
        private Dictionary<ObjectRunSpace, List<DisplayController>> animations = new Dictionary<ObjectRunSpace, List<DisplayController>>();
    }
}
