/*
 * Decides whether an exception needs rewrapping and builds the replacement. Both methods first
 * unwrap one TargetInvocationException level, then test the same cases in the same order:
 * PacException becomes PACException, and EndpointNotFoundException or TimeoutException with an
 * inner exception become a plain Exception carrying that inner message.
 */
using MelnoTec.DMS.PAC;
using System;
using System.Reflection;
using System.ServiceModel;

namespace MelnoTec.DMS.Connection
{
    class ExceptionHandling
    {
        /// <summary>
        /// checks an exception for transformations to be done
        /// </summary>
        /// <param name="ex">exception to check</param>
        /// <returns>true if transformation is needed</returns>
        public static bool NeedsExceptionTransform(Exception ex)
        {
            // Only one level is unwrapped; a TargetInvocationException nested inside another is
            // tested as is.
            if (ex is TargetInvocationException tx)
            {
                ex = tx.InnerException;
            }
            if (ex is PacException)
            {
                return true;
            }
            if (ex is EndpointNotFoundException && ex.InnerException != null)
            {
                return true;
            }
            if (ex is TimeoutException && ex.InnerException != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// transforms an exception
        /// </summary>
        /// <param name="iex">exception to transform</param>
        /// <returns>transformed exception</returns>
        public static Exception TransformException(Exception iex)
        {
            Exception ex = iex;
            if (ex is TargetInvocationException tx)
            {
                ex = tx.InnerException;
            }
            if (ex is PacException pex)
            {
                return new PACException(pex);
            }
            if (ex is EndpointNotFoundException ef && ex.InnerException != null)
            {
                return new Exception(ef.InnerException.Message, iex);
            }
            if (ex is TimeoutException te && ex.InnerException != null)
            {
                // For a timeout wrapping another timeout that has its own inner exception, the
                // message comes from two levels down.
                if (ex.InnerException is TimeoutException te2 && te2.InnerException != null)
                {
                    return new Exception(te2.InnerException.Message, iex);
                }
                else
                {
                    return new Exception(te.InnerException.Message, iex);
                }
            }
            // Reached when NeedsExceptionTransform would return false; the original exception is
            // still wrapped, keeping the unwrapped message and iex as the inner exception.
            return new Exception(ex.Message, iex);
        }
    }
}
