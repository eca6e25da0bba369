using System;

namespace MelnoTec.Common
{
    /// <summary>
    /// Carries an exception out of a background job or task unchanged; callers look at
    /// InnerException (see ExceptionExtensions.Unwrap).
    /// </summary>
    public class ContainerException : Exception
    {
        public ContainerException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }
    }
}
