/*
 * Collects the model's tally-observation log expressions in a LogExpressionCollection. It supplies
 * the XML wrapper element name, how items are created from XML or from scratch, and how the
 * change, insertion and removal hooks reach the model's TallyObservations container, where
 * TallyObservationLog registers its handlers.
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
    internal class TallyObservationLogExpressionList : LogExpressionCollection<TallyObservationLogExpression>
    {
        #region Constructors
        public TallyObservationLogExpressionList(FacilityModel owner)
        : base(owner)
        {
        }
        #endregion // Constructors

        #region LogExpressions overrides
        protected override string LogExpressionsXmlElement
        {
            get { return LogExpressionsXmlElementName; }
        }
        protected override TallyObservationLogExpression CreateFromXml(XmlReader reader, LoadContext loadContext)
        {
            // Delegates to ReadFromXml with this list's model, which yields null for any element
            // that is not TallyObservationLogExpression.
            return TallyObservationLogExpression.ReadFromXml(reader, loadContext, this.Model);
        }
        protected override TallyObservationLogExpression CreateLogExpression(FacilityModel owner)
        {
            return new TallyObservationLogExpression(owner);
        }
        /// <summary>
        /// Each hook checks for a model first, so a list without one accepts edits without
        /// notifying anything.
        /// </summary>
        protected override void NotifyLogExpressionChanged(TallyObservationLogExpression newLogExpression, int index)
        {
            FacilityModel ownerReference = this.Model;
            if (ownerReference != null)
            {
                ownerReference.TallyObservations.ProcessRemoval(newLogExpression, index);
            }
        }
        protected override void NotifyLogExpressionInserted(TallyObservationLogExpression newLogExpression, int index, object tableInstance)
        {
            FacilityModel ownerReference = this.Model;
            if (ownerReference != null)
            {
                ownerReference.TallyObservations.ProcessInsertion(newLogExpression, index, tableInstance);
            }
        }
        /// <summary>
        /// The container's return value goes back to the base collection; without a model the
        /// result is null.
        /// </summary>
        protected override object NotifyLogExpressionRemoved(TallyObservationLogExpression newLogExpression)
        {
            FacilityModel ownerReference = this.Model;
            if (ownerReference != null)
            {
                return ownerReference.TallyObservations.ProcessChange(newLogExpression);
            }
            return null;
        }
        #endregion // LogExpressions overrides

        private const string LogExpressionsXmlElementName = "TallyObservationLogExpressions";

    } // class TallyObservationLogExpressionList
#pragma warning restore 1591

} // namespace Logs
#endregion // Source
