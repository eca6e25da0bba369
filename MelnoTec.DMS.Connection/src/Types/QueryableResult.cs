using System;
using System.Linq;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// OData DataService result
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class QueryableResult<T>
    {
        /// <summary>
        /// Result list as Queryable
        /// </summary>
        public IQueryable<T> Queryable { get; internal set; }
        /// <summary>
        /// <see cref="DataServices.MailDataService"/> or <see cref="DataServices.FileSystemDataService"/>
        /// </summary>
        public object DataService { get; internal set; }
        /// <summary>
        /// <see cref="QueryableType"/>
        /// </summary>
        public QueryableType Type { get; internal set; }
    }
}
