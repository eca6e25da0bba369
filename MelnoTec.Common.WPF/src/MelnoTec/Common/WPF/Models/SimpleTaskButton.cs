/*
 * A dialog entry that closes the dialog and reports its own Result, with fixed layout values for
 * its 16-pixel icon.
 */
using System.Windows.Input;

namespace MelnoTec.Common.WPF.Models
{
    public class SimpleTaskButton : SimpleTaskControl
    {
        public SimpleTaskButton()
            : base()
        {
            // Defaults to Cancel, so a button that is never given a result closes the dialog as
            // cancelled.
            Result = SimpleTaskResult.Cancel;
        }

        public SimpleTaskResult Result
        {
            get { return GetValue<SimpleTaskResult>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Assigned by SimpleTaskDialogModel.AddControl; until then it is null.
        /// </summary>
        public ICommand CloseAction
        {
            get { return GetValue<ICommand>(); }
            set { SetValue(value); }
        }

        public int ImageMargin
        {
            get { return 4; }
        }
        public int ImageColumnWidth
        {
            // 16 + 2 × 4 = 24 pixels.
            get { return ImageSize + (2 * ImageMargin); }
        }
        public int ImageSize
        {
            get { return 16; }
        }

        public string IconName
        {
            get { return "Images/SimpleTaskDialog/closefolder_16x16.png"; }
        }

    }
}
