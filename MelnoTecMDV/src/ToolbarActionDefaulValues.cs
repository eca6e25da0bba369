/*
 * Plain holder for a Text and an IconName, both settable, with no logic of its own.
 */
namespace TorroNix
{
    public class ToolbarActionDefaulValues
    {
        public ToolbarActionDefaulValues()
        {
        }

        public string Text
        {
            get;
            set;
        }

        public string IconName
        {
            get;
            set;
        }


    }
}
