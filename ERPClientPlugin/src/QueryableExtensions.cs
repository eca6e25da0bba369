/*
 * Extends IQueryable with filters and sorting given by property name. Where and
 * WhereStringComparisonIgnoreCase build an x => x.field == value lambda as an expression tree and
 * wrap it in a Queryable.Where call. The query's own provider turns that call into a new query
 * without running it. The OData OrderBy and Where overloads instead wrap the query in a DevExpress
 * WrapperDataServiceQuery and call its methods through dynamic dispatch.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MelnoTec.Common;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.ODataLinq.Helpers;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Expression.Property throws ArgumentException when the element type has no such property.
        /// When the property type differs from T, the value is converted to the property type
        /// first. For example, an int? property compared with an int value takes the conversion
        /// branch, because typeof(int?) != typeof(int).
        /// </summary>
        public static IQueryable Where<T>(this IQueryable query, string field, T value)
        {
            Type elementType = query.ElementType;

            ParameterExpression lambdaParam = Expression.Parameter(elementType, "x");

            MemberExpression body = Expression.Property(lambdaParam, field);

            LambdaExpression lambdaExpression;
            if (body.Type != typeof(T))
                lambdaExpression = Expression.Lambda(
                    Expression.Equal(Expression.Property(lambdaParam, field),
                        Expression.Constant(
                            UtilityFunctions.ChangeTypeNullable(value, body.Type),
                            body.Type)),
                    lambdaParam);
            else
                lambdaExpression = Expression.Lambda(
                    Expression.Equal(Expression.Property(lambdaParam, field),
                        Expression.Constant(value, typeof(T))),
                    lambdaParam);

            // Quote is needed because Queryable.Where takes an Expression<Func<,>>, not a compiled
            // delegate.
            MethodCallExpression whereCallExpression = Expression.Call(
                typeof(Queryable),
                "Where",
                new Type[] { elementType },
                query.Expression,
                Expression.Quote(lambdaExpression));

            return query.Provider.CreateQuery(whereCallExpression);
        }

        /// <summary>
        /// Same tree as the non-generic overload, but the result keeps the element type U.
        /// </summary>
        public static IQueryable<U> Where<U, T>(this IQueryable<U> query, string field, T value)
        {
            Type elementType = query.ElementType;

            ParameterExpression lambdaParam = Expression.Parameter(elementType, "x");

            MemberExpression body = Expression.Property(lambdaParam, field);

            LambdaExpression lambdaExpression;
            if (body.Type != typeof(T))
                lambdaExpression = Expression.Lambda(
                    Expression.Equal(Expression.Property(lambdaParam, field),
                        Expression.Constant(
                            UtilityFunctions.ChangeTypeNullable(value, body.Type),
                            body.Type)),
                    lambdaParam);
            else
                lambdaExpression = Expression.Lambda(
                    Expression.Equal(Expression.Property(lambdaParam, field),
                        Expression.Constant(value, typeof(T))),
                    lambdaParam);

            MethodCallExpression whereCallExpression = Expression.Call(
                typeof(Queryable),
                "Where",
                new Type[] { elementType },
                query.Expression,
                Expression.Quote(lambdaExpression));

            return query.Provider.CreateQuery<U>(whereCallExpression);
        }

        /// <summary>
        /// Matching ignores case because both sides are lowered. The value is lowered here, while
        /// the property is lowered inside the expression for the provider to translate. A null
        /// value compares against a null constant. A property that is not a string throws.
        /// </summary>
        public static IQueryable<U> WhereStringComparisonIgnoreCase<U>(this IQueryable<U> query, string field, string value)
        {
            Type elementType = query.ElementType;

            ParameterExpression lambdaParam = Expression.Parameter(elementType, "x");

            MemberExpression body = Expression.Property(lambdaParam, field);

            LambdaExpression lambdaExpression;
            if (body.Type == typeof(string))
                lambdaExpression = Expression.Lambda(
                    Expression.Equal(Expression.Call(body, "ToLower", Type.EmptyTypes), Expression.Constant(value?.ToLower(), typeof(string))), lambdaParam);
            else
                throw new Exception(tr._("Ungültiges Feld angegeben."));

            MethodCallExpression whereCallExpression = Expression.Call(
                typeof(Queryable),
                "Where",
                new Type[] { elementType },
                query.Expression,
                Expression.Quote(lambdaExpression));

            return query.Provider.CreateQuery<U>(whereCallExpression);
        }
		
		#region OData
		public static IQueryable<U> OrderBy<U>(this IQueryable<U> query, string orderByField, bool isDesc)
        {
            // A null or empty field name leaves the query unsorted.
            if (string.IsNullOrEmpty(orderByField))
                return query;
			
			// Binding is resolved at runtime. The dynamic result is converted to IQueryable<U> on
			// return and throws if it does not convert.
			dynamic dynamicQuery = AssemblyWrapperDataServiceQuery(query);

            ServerModeOrderDescriptor[] sortExpression = new ServerModeOrderDescriptor[]
                { new ServerModeOrderDescriptor(new OperandProperty(orderByField), isDesc) };
		
            return dynamicQuery.OrderBy(sortExpression);
        }
        
        public static IQueryable<U> Where<U>(this IQueryable<U> query, CriteriaOperator op)
        {
            // ReferenceEquals checks for a null reference without going through any operator
            // overloads; a null criterion returns the query unchanged.
            if (ReferenceEquals(op, null))
                return query;
			
			dynamic dynamicQuery = AssemblyWrapperDataServiceQuery(query);

            return dynamicQuery.Where(op);
        }
		#endregion
		
		/// <summary>
		/// Uses reflection to build a WrapperDataServiceQuery&lt;&gt; closed over the query's
		/// element type. It passes the query along with a null first argument, a null criteria
		/// operator, three zero ints and an empty string. If no constructor has exactly this
		/// signature, GetConstructor returns null and Invoke throws.
		/// </summary>
		private static object AssemblyWrapperDataServiceQuery(IQueryable query)
        {
            Type wrapperDataServiceQueryType = typeof(WrapperDataServiceQuery<>).MakeGenericType(query.ElementType);
            
            var constructorInfoObj = wrapperDataServiceQueryType.GetConstructor(
                new Type[] { typeof(object), typeof(IQueryable<>).MakeGenericType(query.ElementType), typeof(CriteriaOperator), typeof(int), typeof(int), typeof(int), typeof(string) }).Invoke(
                    new object[] { null, query, null, 0, 0, 0, String.Empty });

            return constructorInfoObj;
        }
		
        /// <summary>
        /// A null formatProvider means invariant culture. Nullable&lt;T&gt; targets are unwrapped
        /// to T before Convert.ChangeType; for example, "5" to int? converts to int. A value
        /// already of the target type is returned as is. A null value yields the type's default,
        /// such as 0 for int, or null for reference types.
        /// </summary>
        private static object ChangeTypeNullable(object value, Type conversionType, IFormatProvider formatProvider)
        {
            if (formatProvider == null)
                formatProvider = System.Globalization.CultureInfo.InvariantCulture;

            if (value != null)
            {
                if (conversionType != value.GetType())
                {
                    if (conversionType.IsGenericType) //is nullable
                        if (conversionType.GetGenericTypeDefinition() == typeof(Nullable<>))
                            conversionType = conversionType.GetGenericArguments()[0];

                    return Convert.ChangeType(value, conversionType, formatProvider);
                }
                else
                {
                    return value;
                }
            }

            return conversionType.IsValueType ? Activator.CreateInstance(conversionType) : null;
        }
    }
}
