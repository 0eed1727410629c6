// Stand-in for DevExpress Data.Filtering's parser and writer of the criteria language: precedence from Or (lowest)
// through And, Not, comparisons (=, <>, <, >, <=, >=, Like, In, Between, Is Null) and arithmetic to unary
// operators, with [properties], ?parameters, 'strings', #dates#, numbers, True/False/Null, functions and
// [Collection][condition].Aggregate(expression).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DevExpress.Data.Filtering
{
    internal sealed class CriteriaParser
    {
        private readonly string text;
        private int position;

        public CriteriaParser(string text)
        {
            this.text = text;
        }

        public List<OperandValue> Parameters { get; } = new List<OperandValue>();

        public CriteriaOperator ParseAll()
        {
            var result = ParseOr();
            SkipSpace();
            if (position < text.Length)
                throw Error("Unexpected '" + text[position] + "'");
            return result;
        }

        private CriteriaParserException Error(string message) => new CriteriaParserException(message + " at " + position, position);

        private void SkipSpace()
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
                position++;
        }

        private bool TryKeyword(string keyword)
        {
            SkipSpace();
            if (string.Compare(text, position, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            var end = position + keyword.Length;
            if (char.IsLetter(keyword[keyword.Length - 1]) && end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                return false;
            position = end;
            return true;
        }

        private bool TrySymbol(string symbol)
        {
            SkipSpace();
            if (string.CompareOrdinal(text, position, symbol, 0, symbol.Length) != 0)
                return false;
            position += symbol.Length;
            return true;
        }

        private void Expect(string symbol)
        {
            if (!TrySymbol(symbol))
                throw Error("Expected '" + symbol + "'");
        }

        private CriteriaOperator ParseOr()
        {
            var operands = new List<CriteriaOperator> { ParseAnd() };
            while (TryKeyword("Or") || TrySymbol("||"))
                operands.Add(ParseAnd());
            return operands.Count == 1 ? operands[0] : new GroupOperator(GroupOperatorType.Or, operands);
        }

        private CriteriaOperator ParseAnd()
        {
            var operands = new List<CriteriaOperator> { ParseNot() };
            while (TryKeyword("And") || TrySymbol("&&"))
                operands.Add(ParseNot());
            return operands.Count == 1 ? operands[0] : new GroupOperator(GroupOperatorType.And, operands);
        }

        private CriteriaOperator ParseNot()
        {
            if (TryKeyword("Not") || TrySymbol("!"))
                return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            return ParseComparison();
        }

        private CriteriaOperator ParseComparison()
        {
            var left = ParseAdditive();
            while (true)
            {
                if (TrySymbol("<>") || TrySymbol("!="))
                    left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.NotEqual);
                else if (TrySymbol("<="))
                    left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.LessOrEqual);
                else if (TrySymbol(">="))
                    left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.GreaterOrEqual);
                else if (TrySymbol("=="))
                    left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Equal);
                else if (TrySymbol("="))
                    left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Equal);
                else if (TrySymbol("<"))
                    left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Less);
                else if (TrySymbol(">"))
                    left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Greater);
                else if (TryKeyword("Like"))
                    left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Like);
                else if (TryKeyword("In"))
                {
                    Expect("(");
                    var operands = new List<CriteriaOperator>();
                    if (!TrySymbol(")"))
                    {
                        do
                            operands.Add(ParseOr());
                        while (TrySymbol(","));
                        Expect(")");
                    }
                    left = new InOperator(left, operands);
                }
                else if (TryKeyword("Between"))
                {
                    Expect("(");
                    var begin = ParseOr();
                    Expect(",");
                    var end = ParseOr();
                    Expect(")");
                    left = new BetweenOperator(left, begin, end);
                }
                else if (TryKeyword("Is"))
                {
                    var negate = TryKeyword("Not");
                    if (!TryKeyword("Null"))
                        throw Error("Expected 'Null'");
                    left = new UnaryOperator(UnaryOperatorType.IsNull, left);
                    if (negate)
                        left = new UnaryOperator(UnaryOperatorType.Not, left);
                }
                else
                    return left;
            }
        }

        private CriteriaOperator ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (true)
            {
                if (TrySymbol("+"))
                    left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Plus);
                else if (TrySymbol("-"))
                    left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Minus);
                else
                    return left;
            }
        }

        private CriteriaOperator ParseMultiplicative()
        {
            var left = ParseUnary();
            while (true)
            {
                if (TrySymbol("*"))
                    left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Multiply);
                else if (TrySymbol("/"))
                    left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Divide);
                else if (TrySymbol("%"))
                    left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Modulo);
                else
                    return left;
            }
        }

        private CriteriaOperator ParseUnary()
        {
            if (TrySymbol("-"))
                return new UnaryOperator(UnaryOperatorType.Minus, ParseUnary());
            if (TrySymbol("+"))
                return new UnaryOperator(UnaryOperatorType.Plus, ParseUnary());
            if (TrySymbol("~"))
                return new UnaryOperator(UnaryOperatorType.BitwiseNot, ParseUnary());
            return ParsePrimary();
        }

        private CriteriaOperator ParsePrimary()
        {
            SkipSpace();
            if (position >= text.Length)
                throw Error("Unexpected end");
            var c = text[position];
            if (c == '(')
            {
                position++;
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (c == '[')
                return ParseProperty();
            if (c == '\'')
                return new ConstantValue(ReadQuoted('\''));
            if (c == '#')
            {
                var date = ReadQuoted('#');
                return new ConstantValue(DateTime.Parse(date, CultureInfo.InvariantCulture));
            }
            if (c == '?')
            {
                position++;
                var name = ReadIdentifier();
                var parameter = new OperandParameter(name);
                Parameters.Add(parameter);
                return parameter;
            }
            if (char.IsDigit(c) || c == '.')
                return new ConstantValue(ReadNumber());
            if (char.IsLetter(c) || c == '_')
            {
                var start = position;
                var name = ReadIdentifier();
                if (string.Equals(name, "True", StringComparison.OrdinalIgnoreCase))
                    return new ConstantValue(true);
                if (string.Equals(name, "False", StringComparison.OrdinalIgnoreCase))
                    return new ConstantValue(false);
                if (string.Equals(name, "Null", StringComparison.OrdinalIgnoreCase))
                    return new OperandValue(null);
                if (TrySymbol("("))
                {
                    var arguments = new List<CriteriaOperator>();
                    if (!TrySymbol(")"))
                    {
                        do
                            arguments.Add(ParseOr());
                        while (TrySymbol(","));
                        Expect(")");
                    }
                    if (Enum.TryParse(name, true, out FunctionOperatorType type) && type != FunctionOperatorType.Custom && type != FunctionOperatorType.None && type != FunctionOperatorType.CustomNonDeterministic)
                        return new FunctionOperator(type, arguments);
                    return new FunctionOperator(FunctionOperatorType.Custom, new CriteriaOperator[] { new ConstantValue(name) }.Concat(arguments));
                }
                return new OperandProperty(name);
            }
            throw Error("Unexpected '" + c + "'");
        }

        /// <summary>[Name], [Collection][condition].Aggregate(expression) or [Collection].Aggregate(...).</summary>
        private CriteriaOperator ParseProperty()
        {
            var name = ReadQuoted('[', ']');
            var property = new OperandProperty(name);
            CriteriaOperator condition = null;
            var hasCondition = false;
            SkipSpace();
            if (position < text.Length && text[position] == '[')
            {
                position++;
                if (!TrySymbol("]"))
                {
                    condition = ParseOr();
                    Expect("]");
                }
                hasCondition = true;
            }
            if (TrySymbol("."))
            {
                var aggregateName = ReadIdentifier();
                if (!Enum.TryParse(aggregateName, true, out Aggregate aggregate))
                    throw Error("Unknown aggregate '" + aggregateName + "'");
                Expect("(");
                CriteriaOperator expression = null;
                if (!TrySymbol(")"))
                {
                    expression = ParseOr();
                    Expect(")");
                }
                if (name.StartsWith("<", StringComparison.Ordinal) && name.EndsWith(">", StringComparison.Ordinal))
                    return new JoinOperand(name.Substring(1, name.Length - 2), condition, aggregate, expression);
                return new AggregateOperand(property, expression, aggregate, condition);
            }
            if (hasCondition)
                return new AggregateOperand(property, null, Aggregate.Exists, condition);
            return property;
        }

        private string ReadIdentifier()
        {
            SkipSpace();
            var start = position;
            while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_' || text[position] == '.' && start != position && position + 1 < text.Length && char.IsLetter(text[position + 1]) && !IsAggregateAhead()))
                position++;
            if (start == position)
                throw Error("Expected a name");
            return text.Substring(start, position - start);
        }

        private bool IsAggregateAhead()
        {
            var rest = text.Substring(position + 1);
            return Enum.GetNames(typeof(Aggregate)).Any(name => rest.StartsWith(name + "(", StringComparison.OrdinalIgnoreCase));
        }

        private string ReadQuoted(char quote) => ReadQuoted(quote, quote);

        private string ReadQuoted(char open, char close)
        {
            position++;
            var builder = new StringBuilder();
            while (true)
            {
                if (position >= text.Length)
                    throw Error("Unclosed " + open);
                var c = text[position++];
                if (c == close)
                {
                    if (open == close && position < text.Length && text[position] == close)
                    {
                        builder.Append(close);
                        position++;
                        continue;
                    }
                    return builder.ToString();
                }
                if (c == '\\' && open == '[' && position < text.Length)
                    c = text[position++];
                builder.Append(c);
            }
        }

        private object ReadNumber()
        {
            var start = position;
            while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.' || text[position] == 'e' || text[position] == 'E'))
                position++;
            var number = text.Substring(start, position - start);
            var suffix = position < text.Length ? char.ToLowerInvariant(text[position]) : '\0';
            if (suffix == 'm' || suffix == 'd' || suffix == 'f' || suffix == 'l')
                position++;
            if (suffix == 'm')
                return decimal.Parse(number, CultureInfo.InvariantCulture);
            if (suffix == 'f')
                return float.Parse(number, CultureInfo.InvariantCulture);
            if (suffix == 'l')
                return long.Parse(number, CultureInfo.InvariantCulture);
            if (suffix == 'd' || number.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0)
                return double.Parse(number, CultureInfo.InvariantCulture);
            return int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? (object)value : long.Parse(number, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Writes an operator tree back as criteria text (the form Parse reads).</summary>
    internal sealed class CriteriaWriter : ICriteriaVisitor<string>, IClientCriteriaVisitor<string>
    {
        public static string Write(CriteriaOperator criteria) => ReferenceEquals(criteria, null) ? string.Empty : criteria.Accept(new CriteriaWriter());

        private string Child(CriteriaOperator operand) => ReferenceEquals(operand, null) ? "Null" : operand.Accept(this);

        private string Wrapped(CriteriaOperator operand) => operand is GroupOperator || operand is BinaryOperator || operand is BetweenOperator || operand is InOperator ? "(" + Child(operand) + ")" : Child(operand);

        public string Visit(BetweenOperator theOperator) => Wrapped(theOperator.TestExpression) + " Between(" + Child(theOperator.BeginExpression) + ", " + Child(theOperator.EndExpression) + ")";

        public string Visit(BinaryOperator theOperator)
        {
            string symbol;
            switch (theOperator.OperatorType)
            {
                case BinaryOperatorType.Equal: symbol = "="; break;
                case BinaryOperatorType.NotEqual: symbol = "<>"; break;
                case BinaryOperatorType.Greater: symbol = ">"; break;
                case BinaryOperatorType.Less: symbol = "<"; break;
                case BinaryOperatorType.LessOrEqual: symbol = "<="; break;
                case BinaryOperatorType.GreaterOrEqual: symbol = ">="; break;
                case BinaryOperatorType.Like: symbol = "Like"; break;
                case BinaryOperatorType.BitwiseAnd: symbol = "&"; break;
                case BinaryOperatorType.BitwiseOr: symbol = "|"; break;
                case BinaryOperatorType.BitwiseXor: symbol = "^"; break;
                case BinaryOperatorType.Divide: symbol = "/"; break;
                case BinaryOperatorType.Modulo: symbol = "%"; break;
                case BinaryOperatorType.Multiply: symbol = "*"; break;
                case BinaryOperatorType.Plus: symbol = "+"; break;
                default: symbol = "-"; break;
            }
            return Wrapped(theOperator.LeftOperand) + " " + symbol + " " + Wrapped(theOperator.RightOperand);
        }

        public string Visit(UnaryOperator theOperator)
        {
            switch (theOperator.OperatorType)
            {
                case UnaryOperatorType.Not: return "Not " + Wrapped(theOperator.Operand);
                case UnaryOperatorType.IsNull: return Wrapped(theOperator.Operand) + " Is Null";
                case UnaryOperatorType.Minus: return "-" + Wrapped(theOperator.Operand);
                case UnaryOperatorType.BitwiseNot: return "~" + Wrapped(theOperator.Operand);
                default: return "+" + Wrapped(theOperator.Operand);
            }
        }

        public string Visit(InOperator theOperator) => Wrapped(theOperator.LeftOperand) + " In (" + string.Join(", ", theOperator.Operands.Select(Child)) + ")";

        public string Visit(GroupOperator theOperator)
        {
            var separator = theOperator.OperatorType == GroupOperatorType.And ? " And " : " Or ";
            return string.Join(separator, theOperator.Operands.Select(operand => operand is GroupOperator ? "(" + Child(operand) + ")" : Child(operand)));
        }

        public string Visit(OperandValue theOperand)
        {
            if (theOperand is OperandParameter parameter && !string.IsNullOrEmpty(parameter.ParameterName))
                return "?" + parameter.ParameterName;
            var value = theOperand.Value;
            switch (value)
            {
                case null: return "Null";
                case string text: return "'" + text.Replace("'", "''") + "'";
                case bool flag: return flag ? "True" : "False";
                case DateTime date: return "#" + date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
                case decimal number: return number.ToString(CultureInfo.InvariantCulture) + "m";
                case double number: return number.ToString("R", CultureInfo.InvariantCulture) + (number % 1 == 0 ? ".0" : string.Empty);
                case float number: return number.ToString("R", CultureInfo.InvariantCulture) + "f";
                case long number: return number.ToString(CultureInfo.InvariantCulture) + "L";
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        public string Visit(FunctionOperator theOperator)
        {
            if (theOperator.OperatorType == FunctionOperatorType.Custom || theOperator.OperatorType == FunctionOperatorType.CustomNonDeterministic)
            {
                var name = (theOperator.Operands.FirstOrDefault() as OperandValue)?.Value?.ToString() ?? string.Empty;
                return name + "(" + string.Join(", ", theOperator.Operands.Skip(1).Select(Child)) + ")";
            }
            return theOperator.OperatorType + "(" + string.Join(", ", theOperator.Operands.Select(Child)) + ")";
        }

        public string Visit(OperandProperty theOperand) => "[" + theOperand.PropertyName + "]";

        public string Visit(AggregateOperand theOperand)
        {
            var collection = theOperand.CollectionProperty == null ? string.Empty : "[" + theOperand.CollectionProperty.PropertyName + "]";
            var condition = ReferenceEquals(theOperand.Condition, null) ? string.Empty : "[" + Child(theOperand.Condition) + "]";
            if (theOperand.AggregateType == Aggregate.Exists && ReferenceEquals(theOperand.AggregatedExpression, null))
                return collection + (condition.Length == 0 ? "[]" : condition);
            return collection + condition + "." + theOperand.AggregateType + "(" + (ReferenceEquals(theOperand.AggregatedExpression, null) ? string.Empty : Child(theOperand.AggregatedExpression)) + ")";
        }

        public string Visit(JoinOperand theOperand)
        {
            var condition = ReferenceEquals(theOperand.Condition, null) ? "[]" : "[" + Child(theOperand.Condition) + "]";
            return "[<" + theOperand.JoinTypeName + ">]" + condition + "." + theOperand.AggregateType + "(" + (ReferenceEquals(theOperand.AggregatedExpression, null) ? string.Empty : Child(theOperand.AggregatedExpression)) + ")";
        }
    }
}
