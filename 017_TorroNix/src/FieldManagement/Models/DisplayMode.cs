namespace TorroNix.FieldManagement.Models
{
    public enum DisplayMode
    {
        AlternativeStandard,
        Button,
        DropDown,
        Empty,
        IconOnly,
        ImageAndText,
        ImageOnly,
        Menu,
        MenuAction,
        MixedAction,
        SingleAction,
        SplitButton,
        Standard,
        TextOnly
    }
}
