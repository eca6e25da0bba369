using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MelnoTec.Common
{
    /// <summary>
    /// COM-Schnittstelle für asynchrone Datenübertragung (z.B. Drag and Drop)
    /// </summary>
    [ComImport]
    [Guid("3D8B0590-F691-11d2-8EA9-006097DF5BD4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAsyncOperation
    {
        /// <summary>
        /// Asynchronen Modus setzen
        /// </summary>
        void SetAsyncMode([In] int fDoOpAsync);

        /// <summary>
        /// Asynchronen Modus abfragen
        /// </summary>
        void GetAsyncMode(out int pfIsOpAsync);

        /// <summary>
        /// Operation starten
        /// </summary>
        void StartOperation([In] IBindCtx pbcReserved);

        /// <summary>
        /// Abfrage, ob eine Operation läuft
        /// </summary>
        void InOperation(out int pfInAsyncOp);

        /// <summary>
        /// Operation beenden
        /// </summary>
        void EndOperation([In] int hResult, [In] IBindCtx pbcReserved, [In] uint dwEffects);
    }
}
