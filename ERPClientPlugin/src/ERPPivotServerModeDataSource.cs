/*
 * Serves a pivot grid in server mode from a query executor and, for a single pivot cell, computes
 * the drill-down filter by reaching into non-public grid internals through reflection. The
 * executor passed in is stored so that copies made by CreateInstance share it. CalculateFilter
 * returns null whenever a reflected member is missing or the pivot state carries a different model
 * type, and it logs any exception and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Filtering;
using DevExpress.PivotGrid.DataCalculation;
using DevExpress.PivotGrid.ServerMode;
using DevExpress.PivotGrid.ServerMode.Queryable;
using DevExpress.PivotGrid.QueryMode;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// ERP pivot server mode data source.
	/// </summary>
    internal class ERPPivotServerModeDataSource : ServerModeDataSource
    {
		private IPivotQueryExecutor m_exec;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="queryable">Queryable.</param>
		public ERPPivotServerModeDataSource(IQueryable queryable) : this(new ERPQueryableQueryExecutor(queryable))
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="exec">Query executor.</param>
        public ERPPivotServerModeDataSource (IPivotQueryExecutor exec) : base(exec)
		{
			m_exec = exec;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="exec">Query executor.</param>
		/// <param name="caseSensitiveDataBinding">Case sensitive data binding?</param>
        public ERPPivotServerModeDataSource (IPivotQueryExecutor exec, bool caseSensitiveDataBinding) : base(exec, caseSensitiveDataBinding)
		{
			m_exec = exec;
		}

		/// <inheritdoc/>
		protected override QueryDataSource<ServerModeColumn> CreateInstance()
        {
            // Copies reuse the stored executor and the current case-sensitivity setting.
            return new ERPPivotServerModeDataSource(m_exec, CaseSensitiveDataBinding);
        }

		/// <summary>
		/// Calculate the drill down filter for a pivot cell.
		/// </summary>
		/// <param name="state">Pivot state.</param>
		/// <param name="column">Column index.</param>
		/// <param name="row">Row index.</param>
		/// <returns>Filter or null.</returns>
		public CriteriaOperator CalculateFilter (PivotState state, int column, int row)
		{
			try 
			{
                // Reads the internal NonServerModelMetadata property of the current Metadata; a
                // missing property leaves metadata null, which ends in a null result below.
                var fldMeta = typeof(QueryMetadata<ServerModeColumn>).GetProperty("NonServerModelMetadata", BindingFlags.Instance | BindingFlags.NonPublic);
                var metadata = fldMeta?.GetValue(Metadata);

                if (!(state.QueryModeModel is QueryDataSourceModel<ServerModeColumn> model))
				{
					return null;
				}

                if (metadata == null)
                {
                    return null;
                }

                var type = typeof(QueryMetadata<ServerModeColumn>).Assembly.GetType("DevExpress.PivotGrid.QueryMode.NonServerModelMetadata");

                if (type == null) 
                {
                    return null;
                }

                var method = type.GetMethod("CreateInfo", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(QueryMember[]), typeof(QueryMember[]), typeof(ServerModeColumn), typeof(int), typeof(List<string>) }, null);
                // Arguments for CreateInfo are the hierarchy members of the given column and row,
                // each replaced by an empty array when null, followed by a null column, zero and a
                // null list.
                var pars = new object[] { model.Areas.ColumnValues.GetHierarchyMembers(column) ?? new QueryMember[] { }, model.Areas.RowValues.GetHierarchyMembers(row) ?? new QueryMember[] { }, null, 0, null };

                // Walks up from NonServerModelMetadata to its closed QueryExecutorBase<,> base
                // type, where CalculateDrillDownFilterCriteria is looked up and made generic over
                // the drill-down criteria type.
                while (type != null && (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(QueryExecutorBase<,>)))
                {
                    type = type.BaseType;
                }

                if (type == null) 
                {
                    return null;
                }

                var binding = type.GetMethod("CalculateDrillDownFilterCriteria", BindingFlags.Instance | BindingFlags.NonPublic)?.MakeGenericMethod(typeof(ServerModeDrillDownQueryCriteria));
                // Deferred delegate that calls CreateInfo on the metadata and takes the first item
                // of the returned tuple as the criteria; it runs only when the binding method
                // invokes it.
                Func<ServerModeDrillDownQueryCriteria> bind = () => (method?.Invoke(metadata, pars) as Tuple<ServerModeDrillDownQueryCriteria, List<DevExpress.XtraPivotGrid.Data.IColumn>, List<CriteriaColumn>>)?.Item1;
                // The binding method receives the model and the delegate, and the Filter of its
                // result becomes the cell filter; any null along the way yields null.
                var fltr = (binding?.Invoke(metadata, new object[] { model, bind }) as ServerModeDrillDownQueryCriteria)?.Filter;

                if (fltr != null) 
                {
                    // The filter is simplified using the metadata's custom functions provider
                    // before it is returned.
                    fltr = CriteriaSimplifier.Simplify(fltr, Metadata.CustomFunctionsProvider);
                }

                return fltr;
			}
			catch (Exception ex)
			{
                // Failures in any reflected call are logged and reported as no filter.
                MelnoTec.Common.Logging.WriteException(ex);
				return null;
			}
		}
    }
}
