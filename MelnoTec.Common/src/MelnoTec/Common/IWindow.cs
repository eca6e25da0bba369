/*
 * Describes a window by its native handle and runs actions through it, synchronously or as
 * awaitable tasks, with or without results.
 */
using System;
using System.Threading.Tasks;

namespace MelnoTec.Common
{
    public interface IWindow
    {
        IntPtr Handle {
            get;
        }

        bool InvokeRequired {
            get;
        }

        void Invoke(Action action);

        T Invoke<T>(Func<T> action);

        Task InvokeAsync(Action action);

        Task<T> InvokeAsync<T>(Func<T> action);
    }
}
