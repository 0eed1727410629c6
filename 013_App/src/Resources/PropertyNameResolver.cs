using System;
using System.Linq.Expressions;

namespace Resources
{
    /// <summary>
    /// Gives the name of a property of <typeparamref name="T"/> from a lambda that reads it
    /// (r =&gt; r.Name gives "Name"), so change notices, column names and binding members
    /// follow the property when it is renamed.
    /// </summary>
    public static class PropertyNameResolver<T>
    {
        public static string GetName<TProperty>(Expression<Func<T, TProperty>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            Expression body = expression.Body;
            // A value-typed property read through an object-typed lambda arrives wrapped in a conversion.
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;

            if (body is MemberExpression member)
                return member.Member.Name;

            throw new ArgumentException("The expression does not read a property: " + expression, nameof(expression));
        }

        public static string GetPropertyName<TProperty>(Expression<Func<T, TProperty>> expression)
        {
            return GetName(expression);
        }

        public static string A<TProperty>(Expression<Func<T, TProperty>> expression)
        {
            return GetName(expression);
        }
    }
}
