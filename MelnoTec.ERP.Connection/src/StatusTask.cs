/*
 * Task<T> subclass built from a function. Like any Task constructor, it does not run until
 * started.
 */
using System;
using System.Threading.Tasks;

namespace MelnoTec.ERP.Connection
{
	public class StatusTask<T> : Task<T>
	{
		public StatusTask(Func<T> function)
			: base(function)
		{
		}
	}
}
