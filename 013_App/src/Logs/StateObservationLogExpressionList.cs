/*
 * Holds the model's state-observation log expressions as a LogExpressionCollection and supplies
 * the type-specific pieces. These are the XML wrapper element name, how items are created when XML
 * is read or a new one is added, and how change, insertion and removal notices reach the owning
 * model's StateObservations container. Each forwarding hook does nothing when the collection has
 * no model, and in that case the removal hook returns null.
 */
using System.Xml;
using AddInContexts;
using App.Experimentation;
using App.Expressions2;
using App.Facility;

namespace Logs
{
    #region Source
#pragma warning disable 1591

    internal class StateObservationLogExpressionList : LogExpressionCollection<StateObservationLogExpression>
    {
        #region Constructors
public 
        StateObservationLogExpressionList(FacilityModel owner)
            : base(owner)
        {
        }
        #endregion // Constructors

        #region LogExpressions overrides
        protected override string LogExpressionsXmlElement
        {
            get { return LogExpressionsXmlElementName; }
        }
        protected override StateObservationLogExpression CreateFromXml(XmlReader reader, LoadContext loadContext)
        {
            // Passes this collection's model as the owner, so items read from XML belong to the
            // same model as the list.
            return StateObservationLogExpression.ReadFromXml(reader, loadContext, this.Model);
        }
        protected override StateObservationLogExpression CreateLogExpression(FacilityModel owner)
        {
            return new StateObservationLogExpression(owner);
        }
        protected override void NotifyLogExpressionChanged(StateObservationLogExpression newLogExpression, int index)
        {
            FacilityModel ownerReference = this.Model;
            if (ownerReference != null)
            {
                ownerReference.StateObservations.ProcessRemoval(newLogExpression, index);
            }
        }
        /// <summary>
        /// The loggerTableInstance argument is passed on unchanged to the model container.
        /// </summary>
        protected override void NotifyLogExpressionInserted(StateObservationLogExpression newLogExpression, int index, object loggerTableInstance)
        {
            FacilityModel ownerReference = this.Model;
            if (ownerReference != null)
            {
                ownerReference.StateObservations.ProcessInsertion(newLogExpression, index, loggerTableInstance);
            }
        }
        /// <summary>
        /// Hands the model container's result back to the base collection, or null when there is no
        /// model.
        /// </summary>
        protected override object NotifyLogExpressionRemoved(StateObservationLogExpression logExpression)
        {
            FacilityModel ownerReference = this.Model;
            if (ownerReference != null)
            {
                return ownerReference.StateObservations.ProcessChange(logExpression);
            }
            return null;
        }
        #endregion // LogExpressions Overrides

        private const string LogExpressionsXmlElementName = "StateObservationLogExpressions";

    } // class StateObservationLogExpressionList
#pragma warning restore 1591

} // namespace Logs
#endregion
