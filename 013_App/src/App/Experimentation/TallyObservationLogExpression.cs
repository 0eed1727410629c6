/*
 * Defines the tally-observation kind of log expression on top of LogExpressionBase. Count and name
 * lookups use the owning model's tally-observation expression list, warning and description text
 * come from ResourceStrings, and this type turns off evaluation-type support. Loading goes through
 * ReadFromXml. It gets a fresh instance from the owner only when the reader is on this type's
 * element, then hands the reader to the base ReadXml.
 */
using System.Xml;

using AddInContexts;
using App.Facility;
using ValueProviders;

namespace App.Experimentation
{
    #region Source
#pragma warning disable 1591
    internal class TallyObservationLogExpression : LogExpressionBase
    {
        #region Constructors
        public TallyObservationLogExpression(FacilityModel owner)
            : base(owner)
        {
        }
        #endregion // Constructors

        #region LogExpression overrides
        protected override int GetLogExpressionCount(FacilityModel owner)
        {
            return owner.GetTallyObservationLogExpressions().Count;
        }
        protected override bool HasNamedExpression(FacilityModel owner, string expressionName)
        {
            // Name matching here is ordinal, case-sensitive string equality, unlike the
            // NameComparer.NamesEqual match used when TallyObservationLog loads binary logs.
            return owner.GetTallyObservationLogExpressions().Find(de => de.GetName() == expressionName) != null;
        }
        /// <summary>
        /// Returns false, whereas the state-observation kind keeps the base class setting.
        /// </summary>
        protected override bool SupportsEvaluationType
        {
            get
            {
                return false;
            }
        }
        protected override string WarningNomenPrefix
        {
            get
            {
                return "TallyObservationLogExpression_";
            }
        }
        protected override string WarningHeading
        {
            get
            {
                return ResourceStrings.GetModelTallyExpressionWarnings();
            }
        }
        protected override string WarningContent
        {
            get
            {
                return string.Format( ResourceStrings.GetModelTallyLogExpressionWarningFormat(), this.GetName() );
            }
        }
        protected override string ExpressionPropertyDescription
        {
            get
            {
                return ResourceStrings.GetTallyObservationLogExpressionDescription();
            }
        }
        protected override string LogExpressionXmlElement
        {
            get
            {
                return LogExpressionXmlElementName;
            }
        }
        #endregion // LogExpression overrides

        private const string LogExpressionXmlElementName = "TallyObservationLogExpression";

        internal static TallyObservationLogExpression ReadFromXml( XmlReader reader, LoadContext loadContext, FacilityModel owner )
        {
            // Only an element named TallyObservationLogExpression is read; anything else returns
            // null without moving the reader.
            if ( reader.Name == LogExpressionXmlElementName )
            {
                TallyObservationLogExpression expression = owner.CreateTimer();
                expression.ReadXml( reader, loadContext );
                return expression;
            }
            return null;
        }
    } // class TallyObservationLogExpression
#pragma warning restore 1591

} // namespace App.Experimentation
#endregion // Source
