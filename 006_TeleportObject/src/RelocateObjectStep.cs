/*
 * Moves a simulation object to a point given by three coordinate expressions whenever the step
 * runs. The constructor fetches the property readers by name once, and Execute evaluates them
 * against each call's context. A null object or any non-double coordinate reports an error and
 * leaves before anything moves. When the include-nodes flag is non-zero and the object is fixed,
 * each associated node is shifted by the same offset. Every path leaves through the single
 * process-flow exit.
 */
using GalteZa;
using GalteZa.Extensions;

namespace TeleportObject
{
    class RelocateObjectStep : IStep
    {
        #region Private Properties

        IIntelligentObjectReferencePropertyReader _objectProp;
        IExpressionPropertyReader _locationXProp;
        IExpressionPropertyReader _locationYProp;
        IExpressionPropertyReader _locationZProp;
        IPropertyReader _includeNodesProp;

        #endregion

        #region Constructor
        /// <summary>
        /// The string keys must match the names registered in the schema, and a reader of another
        /// type makes its cast throw at construction.
        /// </summary>
        public RelocateObjectStep(IPropertyReaders propertyReaders)
        {
            // Construct the step
            _objectProp = (IIntelligentObjectReferencePropertyReader)propertyReaders.GetProperty("ObjectToMove");
            _locationXProp = (IExpressionPropertyReader)propertyReaders.GetProperty("LocationX");
            _locationYProp = (IExpressionPropertyReader)propertyReaders.GetProperty("LocationY");
            _locationZProp = (IExpressionPropertyReader)propertyReaders.GetProperty("LocationZ");
            _includeNodesProp = (IPropertyReader)propertyReaders.GetProperty("IncludeAssociatedNodes");
        }
        #endregion

        #region IStep Members

        public ExitType Execute(IStepExecutionContext context)
        {
            var obj = _objectProp.GetIntelligentObjectReference(context);
            if (obj == null)
            {
                context.ExecutionInformation.ReportError(_objectProp, "Object reference results in a null value.");
                return ExitType.FollowProcessFlow;
            }

            var locX = _locationXProp.GetExpressionValue(context);
            // Expression results come back untyped, so a non-numeric result is rejected here
            // before the later cast to double.
            if (!(locX is double))
            {
                context.ExecutionInformation.ReportError(_locationXProp, "Is not a numeric value.");
                return ExitType.FollowProcessFlow;
            }

            var locY = _locationYProp.GetExpressionValue(context);
            if (!(locY is double))
            {
                context.ExecutionInformation.ReportError(_locationYProp, "Is not a numeric value.");
                return ExitType.FollowProcessFlow;
            }

            var locZ = _locationZProp.GetExpressionValue(context);
            if (!(locZ is double))
            {
                context.ExecutionInformation.ReportError(_locationZProp, "Is not a numeric value.");
                return ExitType.FollowProcessFlow;
            }

            // The boolean property is read as a double: any non-zero value counts as true and 0.0
            // as false.
            var includeNodes = _includeNodesProp.GetDoubleValue(context) != 0.0;

            var x = (double)locX;
            var y = (double)locY;
            var z = (double)locZ;

            var targetLocation = new FacilityLocation(x, y, z);

            // The old position is kept before the assignment because the node offset is computed
            // from it.
            var prevLocation = obj.Location;

            try
            {
                obj.Location = targetLocation;
            }
            catch (System.NotSupportedException ex)
            {
                // A failed move is reported, not rethrown, so execution continues into the node
                // handling below.
                context.ExecutionInformation.ReportError($"Error setting location of '{obj.HierarchicalDisplayName}'. {ex.Message}");
            }

            // If moving a Fixed object and nodes are included, move the associated nodes
            if (includeNodes)
            {
                if (obj is IFixedRuntimeData fixedObj)
                {
                    // For example, moving from (1,2,0) to (4,2,0) gives a shift of (3,0,0), so a
                    // node at (0,5,0) goes to (3,5,0).
                    var locationShift = targetLocation - prevLocation;
                    foreach (var node in fixedObj.AssociatedNodes)
                    {
                        var newLocation = node.Location + locationShift;
                        try
                        {
                            node.Location = newLocation;
                        }
                        catch (System.NotSupportedException ex)
                        {
                            // Each node failure is reported on its own, and the loop goes on with
                            // the remaining nodes.
                            context.ExecutionInformation.ReportError($"Error setting location of '{node.HierarchicalDisplayName}'. {ex.Message}");
                        }
                    }
                }
            }

            return ExitType.FollowProcessFlow;
        }

        #endregion
    }
}
