/*
 * Keeps a property definition's parameters in two parallel collections: names with text in
 * parameterArray, and numbers in numericValues, with index i in one matching index i in the other.
 * Instances are created as ParameterGridItem objects.
 */
using AgentStatistics;
using App.Expressions3;
using App.Model;
using Dorvetec.DorvetecEnums;
using System.Collections.Generic;

namespace App.Properties
{
    internal abstract class ParameterListPropertyDefinitionBase : StateVariable2
    {
        protected TextPair[] parameterArray;
        internal List<double> numericValues;
        public ParameterListPropertyDefinitionBase(string name, bool firstFlag, bool secondFlag) : base(name, firstFlag, secondFlag)
        {
            DataType = NumericDataType.Real;
            numericValues = new List<double>(2);
        }

        public override StateValueProperty CreateInstance(StateValueList context)
        {
            return new ParameterGridItem(this, context);
        }
        /// <summary>
        /// Rebuilds the array with the new pair appended and adds the value at the same index.
        /// Parameters is therefore null until the first call.
        /// </summary>
        public void AddParameter(string name, double value, string text)
        {
            List<TextPair> list = new List<TextPair>();
            if (parameterArray != null)
            {
                list = new List<TextPair>(parameterArray);
            }
            list.Add(new TextPair(name, text));
            parameterArray = list.ToArray();
            numericValues.Add(value);
        }

        public void SetParameterName(int index, string text)
        {
            // Keeps the pair's Name and replaces only its text; the index must already exist.
            parameterArray[index] = new TextPair(parameterArray[index].Name, text);
        }

        public void SetParameterValue(int index, double value)
        {
            numericValues[index] = value;
        }

        public override TextPair[] Parameters => parameterArray;

        protected override bool SupportsDimensions => false;
    }
}
