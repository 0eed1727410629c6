// Stand-in for DevExpress Data.Filtering's evaluation of criteria against an object: property paths, constants,
// arithmetic, comparisons, logic, In, Between, the common functions and registered custom functions.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
    internal sealed class CriteriaEvaluator : ICriteriaVisitor<object>, IClientCriteriaVisitor<object>
    {
        private readonly object row;

        private CriteriaEvaluator(object row)
        {
            this.row = row;
        }

        public static object Evaluate(CriteriaOperator criteria, object row) => ReferenceEquals(criteria, null) ? null : criteria.Accept(new CriteriaEvaluator(row));

        public static object GetPropertyValue(object target, string path)
        {
            foreach (var part in (path ?? string.Empty).Split('.'))
            {
                if (target == null || part.Length == 0)
                    return target;
                var property = TypeDescriptor.GetProperties(target)[part];
                if (property == null)
                    return null;
                target = property.GetValue(target);
            }
            return target;
        }

        public object Visit(OperandProperty theOperand) => theOperand.PropertyName == "This" ? row : GetPropertyValue(row, theOperand.PropertyName);

        public object Visit(AggregateOperand theOperand)
        {
            var collection = (GetPropertyValue(row, theOperand.CollectionProperty?.PropertyName) as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
            if (!ReferenceEquals(theOperand.Condition, null))
                collection = collection.Where(item => IsTrue(Evaluate(theOperand.Condition, item)));
            var values = ReferenceEquals(theOperand.AggregatedExpression, null) ? collection : collection.Select(item => Evaluate(theOperand.AggregatedExpression, item));
            switch (theOperand.AggregateType)
            {
                case Aggregate.Exists: return collection.Any();
                case Aggregate.Count: return collection.Count();
                case Aggregate.Sum: return values.Sum(v => ToDouble(v));
                case Aggregate.Avg: return values.Any() ? values.Average(v => ToDouble(v)) : (object)null;
                case Aggregate.Min: return values.OrderBy(v => v).FirstOrDefault();
                case Aggregate.Max: return values.OrderByDescending(v => v).FirstOrDefault();
                default: return values.FirstOrDefault();
            }
        }

        public object Visit(JoinOperand theOperand) => null;

        public object Visit(BetweenOperator theOperator)
        {
            var value = Evaluate(theOperator.TestExpression, row);
            return Compare(value, Evaluate(theOperator.BeginExpression, row)) >= 0 && Compare(value, Evaluate(theOperator.EndExpression, row)) <= 0;
        }

        public object Visit(BinaryOperator theOperator)
        {
            var left = Evaluate(theOperator.LeftOperand, row);
            var right = Evaluate(theOperator.RightOperand, row);
            switch (theOperator.OperatorType)
            {
                case BinaryOperatorType.Equal: return Compare(left, right) == 0;
                case BinaryOperatorType.NotEqual: return Compare(left, right) != 0;
                case BinaryOperatorType.Greater: return Compare(left, right) > 0;
                case BinaryOperatorType.Less: return Compare(left, right) < 0;
                case BinaryOperatorType.GreaterOrEqual: return Compare(left, right) >= 0;
                case BinaryOperatorType.LessOrEqual: return Compare(left, right) <= 0;
                case BinaryOperatorType.Like:
                    var pattern = "^" + Regex.Escape(Convert.ToString(right, CultureInfo.InvariantCulture) ?? string.Empty).Replace("%", ".*").Replace("_", ".") + "$";
                    return left != null && Regex.IsMatch(Convert.ToString(left, CultureInfo.InvariantCulture), pattern, RegexOptions.IgnoreCase);
                case BinaryOperatorType.Plus:
                    if (left is string || right is string)
                        return Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture);
                    return ToDouble(left) + ToDouble(right);
                case BinaryOperatorType.Minus: return ToDouble(left) - ToDouble(right);
                case BinaryOperatorType.Multiply: return ToDouble(left) * ToDouble(right);
                case BinaryOperatorType.Divide: return ToDouble(left) / ToDouble(right);
                case BinaryOperatorType.Modulo: return ToDouble(left) % ToDouble(right);
                case BinaryOperatorType.BitwiseAnd: return Convert.ToInt64(left) & Convert.ToInt64(right);
                case BinaryOperatorType.BitwiseOr: return Convert.ToInt64(left) | Convert.ToInt64(right);
                default: return Convert.ToInt64(left) ^ Convert.ToInt64(right);
            }
        }

        public object Visit(UnaryOperator theOperator)
        {
            var value = Evaluate(theOperator.Operand, row);
            switch (theOperator.OperatorType)
            {
                case UnaryOperatorType.Not: return !IsTrue(value);
                case UnaryOperatorType.IsNull: return value == null || value is DBNull;
                case UnaryOperatorType.Minus: return -ToDouble(value);
                case UnaryOperatorType.BitwiseNot: return ~Convert.ToInt64(value);
                default: return value;
            }
        }

        public object Visit(InOperator theOperator)
        {
            var value = Evaluate(theOperator.LeftOperand, row);
            return theOperator.Operands.Any(operand => Compare(value, Evaluate(operand, row)) == 0);
        }

        public object Visit(GroupOperator theOperator) => theOperator.OperatorType == GroupOperatorType.And ? theOperator.Operands.All(o => IsTrue(Evaluate(o, row))) : theOperator.Operands.Any(o => IsTrue(Evaluate(o, row)));

        public object Visit(OperandValue theOperand) => theOperand.Value;

        public object Visit(FunctionOperator theOperator)
        {
            var operands = theOperator.Operands.Select(o => Evaluate(o, row)).ToArray();
            string Text(int index) => index < operands.Length ? Convert.ToString(operands[index], CultureInfo.InvariantCulture) ?? string.Empty : string.Empty;
            switch (theOperator.OperatorType)
            {
                case FunctionOperatorType.Custom:
                case FunctionOperatorType.CustomNonDeterministic:
                    var function = CriteriaOperator.GetCustomFunction(Text(0));
                    return function?.Evaluate(operands.Skip(1).ToArray());
                case FunctionOperatorType.Iif:
                    for (int i = 0; i + 1 < operands.Length; i += 2)
                        if (IsTrue(operands[i]))
                            return operands[i + 1];
                    return operands.Length % 2 == 1 ? operands[operands.Length - 1] : null;
                case FunctionOperatorType.IsNull: return operands.Length > 1 ? operands[0] ?? operands[1] : operands.Length == 0 || operands[0] == null;
                case FunctionOperatorType.IsNullOrEmpty: return string.IsNullOrEmpty(Text(0));
                case FunctionOperatorType.Trim: return Text(0).Trim();
                case FunctionOperatorType.Len: return Text(0).Length;
                case FunctionOperatorType.Upper: return Text(0).ToUpperInvariant();
                case FunctionOperatorType.Lower: return Text(0).ToLowerInvariant();
                case FunctionOperatorType.Concat: return string.Concat(operands.Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));
                case FunctionOperatorType.Contains: return Text(0).IndexOf(Text(1), StringComparison.Ordinal) >= 0;
                case FunctionOperatorType.StartsWith: return Text(0).StartsWith(Text(1), StringComparison.Ordinal);
                case FunctionOperatorType.EndsWith: return Text(0).EndsWith(Text(1), StringComparison.Ordinal);
                case FunctionOperatorType.Substring: return operands.Length > 2 ? Text(0).Substring(Convert.ToInt32(operands[1]), Convert.ToInt32(operands[2])) : Text(0).Substring(Convert.ToInt32(operands[1]));
                case FunctionOperatorType.Abs: return Math.Abs(ToDouble(operands[0]));
                case FunctionOperatorType.Round: return Math.Round(ToDouble(operands[0]), operands.Length > 1 ? Convert.ToInt32(operands[1]) : 0);
                case FunctionOperatorType.Now: return DateTime.Now;
                case FunctionOperatorType.Today: return DateTime.Today;
                case FunctionOperatorType.ToStr: return Text(0);
                case FunctionOperatorType.ToInt: return Convert.ToInt32(operands[0], CultureInfo.InvariantCulture);
                case FunctionOperatorType.ToDouble: return ToDouble(operands[0]);
                default: return null;
            }
        }

        private static bool IsTrue(object value) => value is bool flag && flag;

        private static double ToDouble(object value) => value == null || value is DBNull ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);

        private static int Compare(object left, object right)
        {
            if (left == null || left is DBNull)
                return right == null || right is DBNull ? 0 : -1;
            if (right == null || right is DBNull)
                return 1;
            if (IsNumber(left) && IsNumber(right))
                return ToDouble(left).CompareTo(ToDouble(right));
            if (left.GetType() == right.GetType() && left is IComparable comparable)
                return comparable.CompareTo(right);
            return string.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }

        private static bool IsNumber(object value) => value is int || value is long || value is double || value is float || value is decimal || value is short || value is byte || value is uint || value is ulong;
    }
}
