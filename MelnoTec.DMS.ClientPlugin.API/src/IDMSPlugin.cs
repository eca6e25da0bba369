namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Marker contract of every plugin: plugins are exported to MEF under this type (with
    /// DMSPluginMetadata) and the host tells connection and preview plugins apart by their other
    /// interfaces.
    /// </summary>
    public interface IDMSPlugin
    {
    }
}
