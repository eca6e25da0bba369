using System.Windows;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;

namespace MelnoTec.Common.WPF
{
	/// <summary>
    /// Describes a service that provides some very base services to client model code via dependency property.
	/// </summary>
    public interface IHelperService : IMessageBoxService
	{
		/// <summary>
        /// Gets the window to which this service belongs to.
        /// </summary>
        /// <value>The window of this service.</value>
        Window CurrentWindow { get; }

		/// <summary>
		/// Gets the object to which this behavior belongs to... i.e. the window.
		/// </summary>
		/// <value>The object behavior is associated with.</value>
		FrameworkElement CurrentObject { get; }

		/// <summary>
		/// Gets the thread dispatcher.
		/// </summary>
		Dispatcher ThreadDispatcher { get; }

		/// <summary>
		/// Closes this service's window.
		/// </summary>
		void CloseWindow();
        
        /// <summary>
        /// Gets the hosting window of this instance.
        /// </summary>
        /// <value>The hosting window of this instance or <c>null</c>.</value>
        IHostingWindow IWindow { get; }
	}
}
