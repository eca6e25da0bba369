/*
 * Exposes a plain or generic EventHandler delegate through Handler.
 */
using System;

namespace MelnoTec.Common
{
	public interface IWeakEventHandler
	{
		// Properties
		EventHandler Handler { get; }  
	}

	public interface IWeakEventHandler<E> where E : EventArgs
	{
		// Properties
		EventHandler<E> Handler { get; }  
	}
}
