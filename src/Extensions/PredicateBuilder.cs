/*
 * Combines two predicate expressions over the same type into one lambda joined by AndAlso or
 * OrElse. SubstExpressionVisitor rewrites the second predicate's parameter into the first's, so
 * the result has a single parameter and contains no invocation of the second lambda.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SMSPanel.Common.Extensions
{
    public static class PredicateBuilder
    {
        /// <summary>
        /// The result reuses expr1's parameter; AndAlso short-circuits, so expr2's body is only
        /// evaluated when expr1 is true.
        /// </summary>
        public static Expression<System.Func<T, bool>> And<T>(this Expression<System.Func<T, bool>> expr1,
                                                              Expression<System.Func<T, bool>> expr2)
        {
            var param = expr1.Parameters[0];

            // remap parameters
            var subst = new SubstExpressionVisitor();
            // Without this mapping the second body would still refer to its own parameter, which
            // is not bound by the new lambda.
            subst.Subst[expr2.Parameters[0]] = param;

            return Expression.Lambda<System.Func<T, bool>>(
                Expression.AndAlso(expr1.Body, subst.Visit(expr2.Body)), param);
        }

        /// <summary>
        /// Same remapping as And, joined with OrElse, so expr2 is only evaluated when expr1 is
        /// false.
        /// </summary>
        public static Expression<System.Func<T, bool>> Or<T>(this Expression<System.Func<T, bool>> expr1,
                                                               Expression<System.Func<T, bool>> expr2)
        {
            var param = expr1.Parameters[0];

            // remap parameters
            var subst = new SubstExpressionVisitor();
            subst.Subst[expr2.Parameters[0]] = param;

            return Expression.Lambda<System.Func<T, bool>>(
                Expression.OrElse(expr1.Body, subst.Visit(expr2.Body)), param);
        }

    }

    /// <summary>
    /// .کلاسی برای تعویض نام پارامترها در توابع
    /// </summary>
    internal class SubstExpressionVisitor : ExpressionVisitor
    {
        public readonly Dictionary<Expression, Expression> Subst = new Dictionary<Expression, Expression>();

        protected override Expression VisitParameter(ParameterExpression node)
        {
            Expression newValue;
            // Only mapped parameters are swapped; every other node is returned unchanged.
            return Subst.TryGetValue(node, out newValue) ? newValue : node;
        }
    }
}
