// Stand-in for DevExpress Data.Filtering: the criteria language of filter strings (for example
// "[Kind] In (?kinds) And [Count] > 10"): its operator tree, a parser, the text form and the visitor contracts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like, BitwiseAnd, BitwiseOr, BitwiseXor, Divide, Modulo, Multiply, Plus, Minus }

    public enum UnaryOperatorType { BitwiseNot, Plus, Minus, Not, IsNull }

    public enum GroupOperatorType { And, Or }

    public enum Aggregate { Exists, Count, Max, Min, Avg, Sum, Single, Custom }

    public enum FunctionOperatorType { None, Custom, CustomNonDeterministic, Iif, IsNull, IsNullOrEmpty, Trim, Len, Substring, Upper, Lower, Concat, Contains, StartsWith, EndsWith, Abs, Round, Now, Today, ToStr, ToInt, ToDouble }

    public interface ICriteriaVisitor<T>
    {
        T Visit(BetweenOperator theOperator);

        T Visit(BinaryOperator theOperator);

        T Visit(UnaryOperator theOperator);

        T Visit(InOperator theOperator);

        T Visit(GroupOperator theOperator);

        T Visit(OperandValue theOperand);

        T Visit(FunctionOperator theOperator);
    }

    public interface IClientCriteriaVisitor<T>
    {
        T Visit(OperandProperty theOperand);

        T Visit(AggregateOperand theOperand);

        T Visit(JoinOperand theOperand);
    }

    public interface ICustomFunctionOperator
    {
        string Name { get; }

        object Evaluate(params object[] operands);

        Type ResultType(params Type[] operands);
    }

    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message, int position) : base(message)
        {
            Position = position;
        }

        public int Position { get; }
    }

    public abstract class CriteriaOperator
    {
        private static readonly Dictionary<string, ICustomFunctionOperator> customFunctions = new Dictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);

        public abstract T Accept<T>(ICriteriaVisitor<T> visitor);

        public static void RegisterCustomFunction(ICustomFunctionOperator function)
        {
            lock (customFunctions)
                customFunctions[function.Name] = function;
        }

        public static bool UnregisterCustomFunction(string name)
        {
            lock (customFunctions)
                return customFunctions.Remove(name);
        }

        public static ICustomFunctionOperator GetCustomFunction(string name)
        {
            lock (customFunctions)
                return customFunctions.TryGetValue(name, out var function) ? function : null;
        }

        /// <summary>Parses a filter string; empty text gives null.</summary>
        public static CriteriaOperator Parse(string text, params object[] parameters) => Parse(text, out _);

        public static CriteriaOperator Parse(string text, out OperandValue[] parameters)
        {
            parameters = new OperandValue[0];
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var parser = new CriteriaParser(text);
            var result = parser.ParseAll();
            parameters = parser.Parameters.ToArray();
            return result;
        }

        public static CriteriaOperator TryParse(string text, params object[] parameters)
        {
            try
            {
                return Parse(text, out _);
            }
            catch (CriteriaParserException)
            {
                return null;
            }
        }

        public static string ToString(CriteriaOperator criteria) => criteria?.ToString() ?? string.Empty;

        public static bool CriterionEquals(CriteriaOperator left, CriteriaOperator right) => ToString(left) == ToString(right);

        public static CriteriaOperator And(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.And, operands);

        public static CriteriaOperator Or(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.Or, operands);

        public override string ToString() => CriteriaWriter.Write(this);

        public static bool ReferenceEqualsNull(CriteriaOperator criteria) => ReferenceEquals(criteria, null);
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }

        public OperandProperty(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => ((IClientCriteriaVisitor<T>)visitor).Visit(this);
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }

        public OperandValue(object value)
        {
            Value = value;
        }

        public virtual object Value { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class ConstantValue : OperandValue
    {
        public ConstantValue() { }

        public ConstantValue(object value) : base(value) { }
    }

    public class OperandParameter : OperandValue
    {
        public OperandParameter() { }

        public OperandParameter(string parameterName) : this(parameterName, null) { }

        public OperandParameter(string parameterName, object value) : base(value)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; set; }
    }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator() { }

        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }

        public BinaryOperator(string propertyName, object value, BinaryOperatorType type) : this(new OperandProperty(propertyName), new OperandValue(value), type) { }

        public BinaryOperator(string propertyName, object value) : this(propertyName, value, BinaryOperatorType.Equal) { }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator() { }

        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand)
        {
            OperatorType = operatorType;
            Operand = operand;
        }

        public UnaryOperator(UnaryOperatorType operatorType, string propertyName) : this(operatorType, new OperandProperty(propertyName)) { }

        public CriteriaOperator Operand { get; set; }
        public UnaryOperatorType OperatorType { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator() { }

        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }

        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands.AddRange(operands.Where(o => !ReferenceEquals(o, null)));
        }

        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }

        public GroupOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();

        public static CriteriaOperator Combine(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            var present = operands.Where(o => !ReferenceEquals(o, null)).ToList();
            if (present.Count == 0)
                return null;
            return present.Count == 1 ? present[0] : new GroupOperator(type, present);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator() { }

        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands)
        {
            LeftOperand = leftOperand;
            Operands.AddRange(operands);
        }

        public InOperator(string propertyName, System.Collections.IEnumerable values)
        {
            LeftOperand = new OperandProperty(propertyName);
            foreach (var value in values)
                Operands.Add(value as CriteriaOperator ?? new OperandValue(value));
        }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator() { }

        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression)
        {
            TestExpression = testExpression;
            BeginExpression = beginExpression;
            EndExpression = endExpression;
        }

        public CriteriaOperator TestExpression { get; set; }
        public CriteriaOperator BeginExpression { get; set; }
        public CriteriaOperator EndExpression { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator() { }

        public FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands.AddRange(operands);
        }

        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }

        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands) : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new ConstantValue(customFunctionName) }.Concat(operands)) { }

        public FunctionOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class AggregateOperand : CriteriaOperator
    {
        public AggregateOperand() { }

        public AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, Aggregate aggregateType, CriteriaOperator condition)
        {
            CollectionProperty = collectionProperty;
            AggregatedExpression = aggregatedExpression;
            AggregateType = aggregateType;
            Condition = condition;
        }

        public OperandProperty CollectionProperty { get; set; }
        public CriteriaOperator AggregatedExpression { get; set; }
        public Aggregate AggregateType { get; set; }
        public CriteriaOperator Condition { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => ((IClientCriteriaVisitor<T>)visitor).Visit(this);
    }

    public class JoinOperand : CriteriaOperator
    {
        public JoinOperand() { }

        public JoinOperand(string joinTypeName, CriteriaOperator condition, Aggregate type, CriteriaOperator aggregatedExpression)
        {
            JoinTypeName = joinTypeName;
            Condition = condition;
            AggregateType = type;
            AggregatedExpression = aggregatedExpression;
        }

        public string JoinTypeName { get; set; }
        public CriteriaOperator Condition { get; set; }
        public Aggregate AggregateType { get; set; }
        public CriteriaOperator AggregatedExpression { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => ((IClientCriteriaVisitor<T>)visitor).Visit(this);
    }

    public class CriteriaOperatorCollection : List<CriteriaOperator>
    {
    }
}
