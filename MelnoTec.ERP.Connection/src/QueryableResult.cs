/*
 * Query result held under an EntryLock, whose base receives the release delegate and arguments;
 * its values are set inside this assembly.
 */
namespace MelnoTec.ERP.Connection {
	using System;
	using System.Linq;

	public class QueryableResult : EntryLock {
		public QueryableResult(Delegate releaseFunc, params object[] args):base(releaseFunc, args) {}

		public IQueryable<ERPViewEntity> Queryable { get; internal set; }

		public object DataService { get; internal set; }

		public QueryableType Type { get; internal set; }
	}
}
