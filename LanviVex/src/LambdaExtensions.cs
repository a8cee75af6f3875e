/*
 * Extracts member names from lambda expression trees for property change notification. It also
 * checks that a lambda's current value is not null, reporting the member's name as the parameter
 * name.
 */
using System;
using System.Linq.Expressions;

// For use with property change notification.
namespace LanviVex
{
    public static class LambdaExtensions
    {
        /// <summary>
        /// Get the name of a class property.
        /// </summary>
        public static string GetPropertyName<TProperty>(this Expression<Func<TProperty>> expression)
        {
            // Accepts three body shapes. A plain member access such as () => item.Title gives
            // Title. A conversion wrapping a member access, as when a value-type property is boxed
            // to object, gives that member's name. An array length gives Length. Any other body
            // throws NotImplementedException.
            MemberExpression memberExpression = expression.Body as MemberExpression;

            if (memberExpression == null)
            {
                var unaryExpression = expression.Body as UnaryExpression;
                if (unaryExpression != null)
                {
                    if (unaryExpression.NodeType == ExpressionType.ArrayLength)
                    {
                        return "Length";
                    }

                    memberExpression = unaryExpression.Operand as MemberExpression;
                    if (memberExpression == null)
                    {
                        // A conversion over a method call is read by taking the call's third
                        // argument as a constant holding a MethodInfo and returning that method's
                        // name. A call with fewer arguments, or with a non-constant third
                        // argument, throws.
                        var methodCallExpression = unaryExpression.Operand as MethodCallExpression;
                        if (methodCallExpression == null)
                        {
                            throw new NotImplementedException();
                        }
                        var ce = (ConstantExpression)methodCallExpression.Arguments[2];
                        return ((System.Reflection.MethodInfo)ce.Value).Name;
                    }
                }
                else
                {
                    throw new NotImplementedException();
                }
            }

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Follows the same rules as the overload above, for lambdas that take the instance as a
        /// parameter, such as x =&gt; x.Name giving Name.
        /// </summary>
        public static string GetPropertyName<T, TProperty>(this Expression<Func<T, TProperty>> expression)
        {
            MemberExpression memberExpression = expression.Body as MemberExpression;

            if (memberExpression == null)
            {
                var unaryExpression = expression.Body as UnaryExpression;
                if (unaryExpression != null)
                {
                    if (unaryExpression.NodeType == ExpressionType.ArrayLength)
                    {
                        return "Length";
                    }

                    memberExpression = unaryExpression.Operand as MemberExpression;
                    if (memberExpression == null)
                    {
                        var methodCallExpression = unaryExpression.Operand as MethodCallExpression;
                        if (methodCallExpression == null)
                        {
                            throw new NotImplementedException();
                        }
                        var ce = (ConstantExpression)methodCallExpression.Arguments[2];
                        return ((System.Reflection.MethodInfo)ce.Value).Name;
                    }
                }
                else
                {
                    throw new NotImplementedException();
                }
            }

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Casts the body directly, so only a plain member access works; a converted or other body
        /// throws InvalidCastException.
        /// </summary>
        public static string PropertyToString<R>(this Expression<Func<R>> action)
        {
            var prop = (MemberExpression)action.Body;
            return prop.Member.Name;
        }

        public static void CheckIsNotNull<R>(this Expression<Func<R>> action)
        {
            CheckIsNotNull<R>(action, null);
        }

        /// <summary>
        /// Compiles and runs the lambda on every call to read its current value. With () =&gt;
        /// connectionString, the captured variable appears as a member named connectionString,
        /// which becomes the ArgumentNullException's parameter name. For a non-nullable value type
        /// the null test is never true.
        /// </summary>
        public static void CheckIsNotNull<R>(this Expression<Func<R>> action, string message)
        {
            var prop = (MemberExpression)action.Body;
            var name = prop.Member.Name;

            R result = action.Compile().Invoke();
            if (result == null)
            {
                throw new ArgumentNullException(name, message);
            }
        }
    }
}
