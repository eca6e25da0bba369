/*
 * Declares a generic interface that exposes the object viewed as type T through Cast.
 */
namespace MelnoTec.SME.GUI
{
    public interface IAsSub<T>
    {
        T Cast { get; }
    }
}
