using System;

namespace TorroNix
{
    /// <summary>
    /// Event arguments that carry one value.
    /// </summary>
    internal class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}
