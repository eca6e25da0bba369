/*
 * Exposes a PropertyChangedEventHandler delegate through its Handler property.
 */
using System.ComponentModel;

namespace MelnoTec.Common
{
	public interface IWeakPropertyChangedEventHandler
	{
		// Properties
		PropertyChangedEventHandler Handler { get; }  
	}
}
