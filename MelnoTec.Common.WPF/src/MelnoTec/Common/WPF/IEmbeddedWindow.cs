/*
 * Lets an implementer expose the WPF Window that owns it.
 */
using System.Windows;

namespace MelnoTec.Common.WPF
{
    public interface IEmbeddedWindow
	{
		Window Owner { get; }
	}
}
