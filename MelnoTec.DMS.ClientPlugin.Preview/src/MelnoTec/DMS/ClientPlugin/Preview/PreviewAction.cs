/*
 * Pairs a display name with the command that carries out a preview action.
 */
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.Preview
{
    internal class PreviewAction
    {
        /// <summary>
        /// Both values can be replaced later through the public setters.
        /// </summary>
        public PreviewAction(string name, ICommand command)
        {
            this.Name = name;
            this.Command = command;
        }
        public string Name { get; set; }

        public ICommand Command { get; set; }
    }
}
