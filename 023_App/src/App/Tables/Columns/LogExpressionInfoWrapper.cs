/*
 * Adapts a LogExpressionDTO to ILogExpressionInfo, copying its data format and unit type at
 * construction and exposing the DTO itself as the column key.
 */
using Annotations;
using GalteZa;
using BrideLin.DTO;
using System.Collections.Generic;

namespace App.Tables.Columns
{
    internal class LogExpressionInfoWrapper : ILogExpressionInfo
    {
        private readonly LogExpressionDTO _logExpression;
        private readonly GalteZa.ExpressionDataFormat _dataFormat;
        private readonly GalteZa.DorvetecUnitType _unitType;

        public LogExpressionInfoWrapper(LogExpressionDTO logExpression)
        {
            _logExpression = logExpression;
            _dataFormat = logExpression.DataFormat;
            // UnitType is nullable on the DTO; a null becomes the enum's default value.
            _unitType = logExpression.UnitType.GetValueOrDefault();
        }

        public ExpressionDataFormat DataFormat => _dataFormat;

        public DorvetecUnitType UnitType => _unitType;

        /// <summary>
        /// Returns the DTO instance itself, so a caller can map a column back to its log
        /// expression.
        /// </summary>
        public object Key => _logExpression;

        public string Name => _logExpression.Name;
    }
}
