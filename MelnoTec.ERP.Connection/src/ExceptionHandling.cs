/*
 * Turns a timeout exception that wraps a deeper cause into a plain Exception carrying that cause's
 * message. The original exception is kept as the inner exception.
 */
using System;

namespace MelnoTec.ERP.Connection
{
	internal class ExceptionHandling
	{
		public static bool NeedsExceptionTransform(Exception ex)
		{
			return ex is TimeoutException && ex.InnerException != null;
		}

		/// <summary>
		/// Unwraps at most two timeout layers. For example, a timeout wrapping a timeout wrapping
		/// an IO error with message "x" yields Exception("x", original).
		/// </summary>
		public static Exception TransformException(Exception ex)
		{
			if (ex is TimeoutException && ex.InnerException != null)
			{
				if (ex.InnerException is TimeoutException && ex.InnerException.InnerException != null)
				{
					return new Exception(ex.InnerException.InnerException.Message, ex);
				}
				return new Exception(ex.InnerException.Message, ex);
			}
			return new Exception(ex.Message, ex);
		}
	}
}
