/*
 * A plain text entry with no extra properties.
 */
namespace MelnoTec.Common.WPF.Models
{
    public class SimpleTaskLabel : SimpleTaskControl
    {
        public SimpleTaskLabel()
            : base()
        {

        }
    }
}
