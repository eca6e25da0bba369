/*
 * A dialog entry shown with a fixed 32-pixel warning icon.
 */
using System.Windows;

namespace MelnoTec.Common.WPF.Models
{
    public class SimpleTaskIconLabel : SimpleTaskControl
    {
        public SimpleTaskIconLabel()
            : base()
        {
            
        }

        public Thickness ImageMargin
        {
            // Left 5, top 5, right 15, bottom 0: the wider right margin separates the icon from
            // the text.
            get { return new Thickness(5, 5, 15, 0); }
        }

        public int ImageSize
        {
            get { return 32; }
        }

        public string IconName
        {
            get { return "Images/SimpleTaskDialog/warning_32x32.png"; }
        }
    }
}
