using GalteZa;

namespace BrideLin.DTO
{
    /// <summary>
    /// Log Expression Name and Data Format
    /// </summary>
    public class LogExpressionNameAndDataFormatDTO
    {
        /// <summary>
        /// Expression Name
        /// </summary>
        public string Name
        {
            // Name and DataFormat travel as a pair, so whatever reads the expression value relies
            // on this format to interpret it.
            get;
            set;
        }

        /// <summary>
        /// Expression Data Format 
        /// </summary>
        public ExpressionDataFormat DataFormat
        {
            get;
            set;
        }
    }
}
