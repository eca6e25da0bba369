/*
 * Exposes a NotifyCollectionChangedEventHandler delegate through its Handler property.
 */
using System.Collections.Specialized;

namespace MelnoTec.Common
{
	public interface IWeakNotifyCollectionChangedEventHandler
	{
		// Properties
		NotifyCollectionChangedEventHandler Handler { get; }  
	}
}
