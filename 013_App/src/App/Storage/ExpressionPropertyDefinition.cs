using App.Model;
using App.Properties;
using Dorvetec.DorvetecEnums;

namespace App.Storage {
    /// <summary>
    /// A property whose value is an expression, evaluated while the model runs to a number in the
    /// property's units.
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionName("ExpressionProperty")]
    internal class ExpressionPropertyDefinition : NumericPropertyDefinition, GalteZa.IExpressionPropertyDefinition, GalteZa.IPropertyDefinition, GalteZa.IExpressionTableColumn {
        public ExpressionPropertyDefinition(string name) : base(name, NumericDataType.Real) {
        }

        /// <summary>
        /// When set, the expression may name the states of other objects than its own (the
        /// candidate an object is matched against).
        /// </summary>
        public bool SupportForeignStates { get; set; }

        bool GalteZa.IExpressionPropertyDefinition.SupportsCandidateReferences {
            get { return SupportForeignStates; }
            set { SupportForeignStates = value; }
        }

        public override PropertyInstance CreateInstance(TableRow row) {
            return new ExpressionProperty(this, row);
        }

        public override void CopyFrom(PropertyDefinition source) {
            base.CopyFrom(source);
            ExpressionPropertyDefinition expressionSource = source as ExpressionPropertyDefinition;
            if (expressionSource != null) {
                SupportForeignStates = expressionSource.SupportForeignStates;
            }
        }
    }
}
