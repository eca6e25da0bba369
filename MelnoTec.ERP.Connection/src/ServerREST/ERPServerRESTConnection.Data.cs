using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.DMS;
using si = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.ServerREST
{
    /// <summary>
    /// Grid data: the rows of a view, a selection of it or a designer preview, as a LINQ queryable
    /// over the server's OData service. The row type is built at run time from the view's columns
    /// on ERPViewEntity.
    /// </summary>
    public partial class ERPServerRESTConnection
    {
        /// <summary>
        /// Every data path, whether view, selection or preview, serves its rows under this one
        /// entity set name. Both OData services query it.
        /// </summary>
        private const string EntitySetName = "Entities";

        /// <summary>
        /// Reads DataServiceMode on each call, so a change affects only queryables created
        /// afterwards.
        /// </summary>
        private static QueryableType GetMode()
        {
            switch (DataServiceMode)
            {
                case 1: return QueryableType.ODataV3;
                case 2: return QueryableType.ODataV4;
                default: return QueryableType.ODataV4Ex;
            }
        }

        internal override QueryableResult GetViewQueryableInternal(ERPViewInfo info, int refId, string datasetFilter, bool oData = true)
        {
            var result = new QueryableResult(null);
            // Needs no release action, because a plain view holds no server-side state for this
            // result.
            FillQueryable(result, $"sme/Data/view/{refId}", info.ViewColumns?.Select(c => Tuple.Create(c.FieldName, c.StorageType)), datasetFilter, null, oData);
            return result;
        }

        /// <summary>
        /// The server keeps the selection until the result is released.
        /// </summary>
        internal override QueryableResult GetSelectViewQueryableInternal(ERPViewInfo info, int refId, int[] entityIds, string datasetFilter, bool oData = true)
        {
            var req = new si::CreateSelectViewRequest { RefId = refId, EntityIds = entityIds };
            var res = Run(async () => await PerformRequest<si::CreateSelectViewRequest, si::CreateSelectViewResult>(HttpMethod.Post, "sme/Data/CreateSelectView", req).Throw());
            // The release action captures the server's ViewId. Releasing the result destroys
            // exactly this selection in the background.
            var result = new QueryableResult(new Action(() => ReleaseInBackground("sme/Data/DestroySelectView", new si::DestroySelectViewRequest { ViewId = res.ViewId })));
            FillQueryable(result, $"sme/Data/select/{res.ViewId}", info.ViewColumns?.Select(c => Tuple.Create(c.FieldName, c.StorageType)), datasetFilter, null, oData);
            return result;
        }

        internal override MgmtViewPreview GetViewPreviewInternal(int tableId, MgmtViewColumn[] columns, string databaseFilter, bool oData)
        {
            var req = new si::CreateViewPreviewRequest { TableId = tableId, Columns = MapArray<MgmtViewColumn, si::MgmtViewColumn>(columns) };
            var res = Run(async () => await PerformRequest<si::CreateViewPreviewRequest, si::CreateViewPreviewResult>(HttpMethod.Post, "sme/Data/CreateViewPreview", req).Throw());
            var preview = new MgmtViewPreview(new Action(() => ReleaseInBackground("sme/Data/DestroyViewPreview", new si::DestroyViewPreviewRequest { PreviewId = res.PreviewId })));
            preview.Columns = MapArray<si::MgmtViewColumn, MgmtViewColumn>(res.Columns);
            // The row type is built from the columns the server returned, not the requested ones.
            // A preview passes the database filter rather than a dataset filter.
            FillQueryable(preview, $"sme/Data/preview/{res.PreviewId}", preview.Columns?.Select(c => Tuple.Create(c.FieldName, c.StorageType)), null, databaseFilter, oData);
            return preview;
        }

        private void FillQueryable(QueryableResult result, string path, IEnumerable<Tuple<string, ERPStorageType>> columns, string datasetFilter, string databaseFilter, bool oData)
        {
            // Only the OData services are spoken here; Remote.Linq queries are not.
            if (!oData)
                throw new NotSupportedException(tr._("Die Abfrageart wird von dieser Verbindung nicht unterstützt."));

            var rowType = GetViewEntityType(columns);
            var mode = GetMode();
            // Built once and captured by the SendingRequest2 handlers below. Every later request
            // of this queryable carries the session and token that were current at creation time.
            var headers = new Dictionary<string, string> { ["SessionID"] = Info.SessionID };
            if (!string.IsNullOrEmpty(Info.Token))
                headers["Authorization"] = "Bearer " + Info.Token;
            if (datasetFilter != null)
                headers["DatasetFilter"] = datasetFilter.HeaderEncode();
            if (databaseFilter != null)
                headers["DatabaseFilter"] = databaseFilter.HeaderEncode();

            if (mode == QueryableType.ODataV3)
            {
                var ds = new DynamicODataService(new Uri(Info.ConnectionUri).Append(path, "odata/v3/"));
                // Registered under the dynamic type's full name so the service materializes rows
                // as the built row type.
                ds.TypeMapping[rowType.FullName] = rowType;
                // NoTracking keeps rows out of the context's identity map, so every enumeration
                // yields fresh objects.
                ds.MergeOption = System.Data.Services.Client.MergeOption.NoTracking;
                ds.SendingRequest2 += (o, a) =>
                {
                    foreach (var h in headers)
                        a.RequestMessage.SetHeader(h.Key, h.Value);
                };
                result.DataService = ds;
                result.Queryable = (IQueryable<ERPViewEntity>)ds.GetServiceQuery(rowType, EntitySetName);
            }
            else
            {
                var ds = new DynamicODataV4Service(new Uri(Info.ConnectionUri).Append(path, "odata/v4/"));
                ds.TypeMapping[rowType.FullName] = rowType;
                ds.MergeOption = Microsoft.OData.Client.MergeOption.NoTracking;
                ds.Format.UseJson();
                ds.SendingRequest2 += (o, a) =>
                {
                    foreach (var h in headers)
                        a.RequestMessage.SetHeader(h.Key, h.Value);
                };
                result.DataService = ds;
                result.Queryable = (IQueryable<ERPViewEntity>)ds.GetServiceQuery(rowType, EntitySetName);
            }
            result.Type = mode;
        }

        /// <summary>
        /// The row type of a view: ERPViewEntity with one property per column, typed by the
        /// column's storage type. Views with the same columns share one type.
        /// </summary>
        private Type GetViewEntityType(IEnumerable<Tuple<string, ERPStorageType>> columns)
        {
            var info = new DynamicClassInfo("ERPView", typeof(ERPViewEntity), new Type[] { });
            // Seeded with ERPViewEntity's own property names. A column named like a base property,
            // or a repeated column, is skipped, and the first occurrence wins.
            var names = new HashSet<string>(typeof(ERPViewEntity).GetProperties().Select(p => p.Name));
            foreach (var col in columns ?? Enumerable.Empty<Tuple<string, ERPStorageType>>())
            {
                if (string.IsNullOrEmpty(col.Item1) || !names.Add(col.Item1))
                    continue;
                info.Properties.Add(new DynamicPropertyInfo(col.Item1, MapTo<ERPStorageType, Type>(col.Item2)));
            }
            return DynamicTypeFactory.GetDynamicTypeFactory(typeof(ERPServerRESTConnection).FullName).CreateDynamicType(info);
        }

        private static ERPViewEntity CreateViewEntity(Type rowType, ERPEntity entity)
        {
            // The row type must have a parameterless constructor.
            var row = (ERPViewEntity)Activator.CreateInstance(rowType);
            row.__Id = entity.Id;
            foreach (var p in entity.Properties ?? Enumerable.Empty<ERPEntityPropertyBase>())
            {
                // A null FieldName becomes "", which matches no property, so that value is
                // skipped.
                var target = rowType.GetProperty(p.FieldName ?? "");
                // Value is read by reflection because each property class declares it with its own
                // type.
                var value = p.GetType().GetProperty("Value")?.GetValue(p);
                // A value whose type does not fit the column is dropped silently. Null is written,
                // which sets a value-type property to its default.
                if (target != null && target.CanWrite && (value == null || target.PropertyType.IsInstanceOfType(value)))
                    target.SetValue(row, value);
            }
            return row;
        }
    }
}
