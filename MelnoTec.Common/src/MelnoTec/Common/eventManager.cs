/*
 * Delegate taking one handler of reference type H, returning nothing.
 */
namespace MelnoTec.Common
{ 	
	public delegate void UnregisterDelegate<H>(H eventHandler) where H : class;
}
