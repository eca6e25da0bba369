using System;
using System.Reflection;
using MelnoTec.DMS.Connection;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// Turns the connection layer's exceptions into the application interface's own: login
    /// failures into LoginException, failed operations and a lost session into
    /// ConnectionException. Anything else passes through unchanged.
    /// </summary>
    internal static class ExcpetionHandling
    {
        public static bool NeedsExceptionTransform(Exception ex)
        {
            ex = Unwrap(ex);
            return ex is DMSLoginException || ex is DMSException || ex is DMSSessionLostException;
        }

        public static Exception TransformException(Exception ex)
        {
            var inner = Unwrap(ex);
            if (inner is DMSLoginException lex)
                return new LoginException(lex);
            if (inner is DMSException dex)
                return new ConnectionException(dex);
            if (inner is DMSSessionLostException sex)
                return new ConnectionException(ExceptionErrorType.ConnectionError, 0, sex.Message, sex);
            return ex;
        }

        /// <summary>
        /// Calls run on the thread pool or through reflection arrive wrapped; the single inner
        /// exception is the one that counts.
        /// </summary>
        private static Exception Unwrap(Exception ex)
        {
            while (true)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                else if (ex is AggregateException ag && ag.InnerExceptions.Count == 1)
                    ex = ag.InnerExceptions[0];
                else
                    return ex;
            }
        }
    }
}
