using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Resources
{
    /// <summary>
    /// Builds factories from constructors, named as the callers name them (an instruction's factory
    /// takes the instruction's name plus "Factory"), and tells which types the lists leave out.
    /// </summary>
    internal static class FactoryBuilder
    {
        /// <summary>
        /// True for a type marked [Obsolete] (also when inherited): the step and element lists
        /// leave it out, as the design add-in menu does with such add-ins.
        /// </summary>
        public static bool IsObsolete(Type type) => type.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length > 0;

        /// <summary>A factory calling a constructor that takes one argument.</summary>
        public static Func<T, TResult> BuildFactory<T, TResult>(ConstructorInfo constructor, string name)
        {
            ParameterExpression argument = Expression.Parameter(typeof(T), "argument");
            return Expression.Lambda<Func<T, TResult>>(Expression.Convert(Expression.New(constructor, argument), typeof(TResult)), name, new[] { argument }).Compile();
        }

        /// <summary>A factory calling a parameterless constructor.</summary>
        public static Func<TResult> BuildParameterlessFactory<TResult>(ConstructorInfo constructor, string name)
        {
            return Expression.Lambda<Func<TResult>>(Expression.Convert(Expression.New(constructor), typeof(TResult)), name, Array.Empty<ParameterExpression>()).Compile();
        }
    }
}
