/*
 * Window placement record serialized with Newtonsoft.Json. Opt-in serialization means only the
 * properties marked JsonProperty are written: position, size and the maximized flag.
 */
using Newtonsoft.Json;
namespace TorroNix.HomeView;
[JsonObject(MemberSerialization.OptIn)]
public class WindowSaveState
{
    [JsonProperty]
    public int WindowTop { get; set; }
    [JsonProperty]
    public int WindowLeft { get; set; }
    [JsonProperty]
    public int WindowWidth { get; set; }
    [JsonProperty]
    public int WindowHeight { get; set; }
    [JsonProperty]
    public bool WindowMaximized { get; set; }
}
