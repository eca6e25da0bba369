// Stand-in for DevExpress (DevExpress.Mvvm.DataAnnotations): marks a view model method as a command.
using System;

namespace DevExpress.Mvvm.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute() : this(true) { }
        public CommandAttribute(bool isCommand) { IsCommand = isCommand; }

        public bool IsCommand { get; }
        public string Name { get; set; }
        public string CanExecuteMethodName { get; set; }
        public bool UseCommandManager { get; set; } = true;
    }
}
