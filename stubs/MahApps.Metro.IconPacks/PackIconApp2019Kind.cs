// Stand-in for MahApps.Metro.IconPacks: the app icon kinds that 026 names (026 TableViewModel.AnalysisAndPrefilters.cs); no icon is drawn.
namespace MahApps.Metro.IconPacks
{
    /// <summary>Kinds of icon of the app icon pack.</summary>
    public enum PackIconApp2019Kind
    {
        InstantRuntimeStart,
        People,
    }
}
