using System;
using System.Reflection;

namespace MelnoTec.Common
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Strips ContainerException, TargetInvocationException and AggregateException wrappers
        /// and returns the exception they carry.
        /// </summary>
        public static Exception Unwrap(this Exception ex)
        {
            while ((ex is ContainerException || ex is TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }

        /// <summary>
        /// Finds the first exception of type T in ex and its inner exceptions.
        /// </summary>
        public static bool TryGetSelfOrInner<T>(this Exception ex, ref T result) where T : Exception
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is T found)
                {
                    result = found;
                    return true;
                }
            }
            return false;
        }

        public static bool Is<T>(this Exception ex) where T : Exception
        {
            T found = null;
            return ex.TryGetSelfOrInner(ref found);
        }

        /// <summary>
        /// The name 017 uses for Is.
        /// </summary>
        public static bool IsSelfOrInnter<T>(this Exception ex) where T : Exception
        {
            return ex.Is<T>();
        }

        /// <summary>
        /// The first exception of type T in ex and its inner exceptions, else null.
        /// </summary>
        public static T SelfOrInner<T>(this Exception ex) where T : Exception
        {
            T found = null;
            ex.TryGetSelfOrInner(ref found);
            return found;
        }
    }
}
