/*
 * Holds descriptive data for one icon: a name fixed at construction, optional alternative names,
 * search keywords, a path and dimensions.
 */
namespace MelnoTec.Common.WPF;

public class IconInfo
{
    private readonly string name;
    public IconInfo(string name)
    {
        this.name = name;
    }

    public string Name { get { return name; } }
    public string[]? AlternativeNames { get; set; }
    public string[]? SearchKeywords { get; set; }

    public string? Path { get; set; }

    public double Width { get; set; }
    public double Height { get; set; }
}
