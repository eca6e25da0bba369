using DevExpress.Data.Filtering;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    /// <summary>
    /// A function about the current user that a grid filter may name; it is replaced by its value
    /// before the filter is applied (GridDateFilterSubstitutor).
    /// </summary>
    public interface IERPCustomFunction : ICustomFunctionOperator
    {
    }

    /// <summary>
    /// A file name function that stands for a fixed placeholder text (e.g. "[filename]").
    /// </summary>
    internal interface IConstantCustomFunction
    {
        string Constant { get; }
    }
}
