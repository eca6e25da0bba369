/*
 * An exception whose message is paired with the ApplicationConfigItem that caused it, for the
 * caller.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    internal class CheckContainerException : Exception
    {
        internal CheckContainerException(string message, ApplicationConfigItem item) : base(message)
        {
            this.Item = item;
        }

        public ApplicationConfigItem Item { get; private set; }
    }
}
