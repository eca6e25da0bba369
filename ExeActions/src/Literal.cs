/// <summary>
/// Keys of the add-in configuration the host hands to Createinstance.
/// </summary>
internal static class Literal
{
	/// <summary>
	/// Path of the XML settings file holding the ExeActions list (without it: the default settings file).
	/// </summary>
	public const string Plugin_ExeActionsConfigXmlPath = "ExeActionsConfigXmlPath";
}
