/*
 * Configures a queryable executor for the pivot grid. It sets the syntax helper's entity and
 * PostgreSQL flags, turns on identifier escaping when that property exists, and replaces the
 * private query factory of the item-value fetcher with ERPEntityCriteriaHelper.
 */
using System.Linq;
using System.Reflection;
using DevExpress.PivotGrid.ServerMode.Queryable;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// ERP Queryable Query Executor.
    /// </summary>
    internal class ERPQueryableQueryExecutor : QueryableQueryExecutor
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="queryable">Queryable</param>
        public ERPQueryableQueryExecutor (IQueryable queryable) : base(queryable) 
        {
           SyntaxHelper.IsEntity = true;
           SyntaxHelper.IsPostgre = true;
           SyntaxHelper.GetType().GetProperty("EscapeIdentifier")?.SetValue(SyntaxHelper, true);

           // Both fields are found by name through reflection; if either one is missing, the
           // factory is left unchanged.
           var fldEsyncGetItemValues = typeof(QueryableQueryExecutor).GetField("esyncGetItemValues", BindingFlags.NonPublic | BindingFlags.Instance);
           var esyncGetItemValues = fldEsyncGetItemValues?.GetValue(this);

           if (esyncGetItemValues != null) 
           {
               var fldQueryFactory = esyncGetItemValues.GetType().GetField("queryFactory", BindingFlags.NonPublic | BindingFlags.Instance);

               if (fldQueryFactory != null)
               {
                   fldQueryFactory.SetValue(esyncGetItemValues, new ERPEntityCriteriaHelper());
               }
           }
        }
    }
}
