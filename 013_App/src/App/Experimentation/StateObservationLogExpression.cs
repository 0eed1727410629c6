/*
 * Defines the state-observation kind of log expression by filling in the hooks of
 * LogExpressionBase. Counting and name lookup go to the owning model's state-observation
 * expression list, warning text and the property description come from ResourceStrings, and the
 * XML element name is fixed. ReadFromXml is the loading entry point: it acts only when the reader
 * is on a matching element, gets a new instance from the owner and lets the base class read the
 * rest.
 */
using System.Xml;

using AddInContexts;
using App.Facility;
using ValueProviders;

namespace App.Experimentation
{
    internal class StateObservationLogExpression : LogExpressionBase
    {
        #region Constructors
        public StateObservationLogExpression( FacilityModel owner )
            : base( owner )
        {
        }
        #endregion // Constructors
        #region LogExpression overrides
        protected override int GetLogExpressionCount( FacilityModel owner )
        {
            return owner.GetStateObservationLogExpressions().Count;
        }
        protected override bool HasNamedExpression( FacilityModel owner, string expressionName )
        {
            // True when any expression in the model's list has exactly this name; string == is an
            // ordinal, case-sensitive comparison.
            return owner.GetStateObservationLogExpressions().Find( de => de.GetName() == expressionName ) != null;
        }


        protected override string WarningNomenPrefix
        {
            get
            {
                return "StateObservationLogExpression_";
            }
        }
        protected override string WarningHeading
        {
            get
            {
                return ResourceStrings.GetModelLogExpressionWarnings();
            }
        }
        protected override string WarningContent
        {
            get
            {
                // The expression's current name is put into the resource format string each time
                // the property is read.
                return string.Format( ResourceStrings.GetModelStateLogExpressionWarningFormat(), this.GetName() );
            }
        }
        protected override string ExpressionPropertyDescription
        {
            get
            {
                return ResourceStrings.GetStateObservationLogExpressionDescription();
            }
        }
        protected override string LogExpressionXmlElement
        {
            get
            {
                return LogExpressionXmlElementName;
            }
        }
        #endregion // LogExpression Overrides
        private const string LogExpressionXmlElementName = "StateObservationLogExpression";
        internal static StateObservationLogExpression ReadFromXml( XmlReader reader, LoadContext loadContext, FacilityModel owner )
        {
            // Any other element name yields null and leaves the reader where it is.
            if ( reader.Name == LogExpressionXmlElementName )
            {
                StateObservationLogExpression logExpression = owner.CreateRoute();
                logExpression.ReadXml( reader, loadContext );
                return logExpression;
            }
            return null;
        }
    } // class StateObservationLogExpression
}     // namespace App.Experimentation
