namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Links a view action to a scan profile. The client reads no field of it (the profiles it
    /// uses come with ERPViewActions), so none is taken from the JSON.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPActionToScanProfile
    {
    }
}
