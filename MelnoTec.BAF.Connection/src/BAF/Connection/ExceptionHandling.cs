/*
 * Only a TimeoutException with an inner exception qualifies for transformation. Its replacement
 * takes the message from up to two nested levels down and keeps the original as InnerException.
 */
using System;

namespace MelnoTec.BAF.Connection
{
    class ExceptionHandling
    {
        public static bool NeedsExceptionTransform (Exception ex) {
            if(ex is TimeoutException && ex.InnerException != null)
                return true;

            return false;
        }

        public static Exception TransformException (Exception ex) {
            if (ex is TimeoutException && ex.InnerException != null) {
                // Special case: WCF Stacked TimeoutExceptions
                if(ex.InnerException is TimeoutException && ex.InnerException.InnerException != null)
                    return new Exception (ex.InnerException.InnerException.Message, ex);
                else
                    return new Exception (ex.InnerException.Message, ex);
            }

            return new Exception (ex.Message, ex);
        }
    }
}
