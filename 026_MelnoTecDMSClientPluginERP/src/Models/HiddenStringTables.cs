using MelnoTec.Common;

// The other forms under which 026 reads hidden strings by number: MSG.tr + id (the designer's DMS permission
// editor), Translator.Instance.Translate(id) (the calendar view) and _(id, args) (scheduled actions). Like
// HiddenStrings.cs they answer as 009's StringResolver.Lookup, which decodes nothing here (no resource): a job
// whose path needs such a string stops there.
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal sealed class MSG
    {
        internal static readonly MSG tr = new MSG();

        public static string operator +(MSG table, int id) => StringResolver.Lookup(id);
    }

    internal static class HiddenStringTables
    {
        internal static string Translate(this ITranslation translation, int id) => StringResolver.Lookup(id);

        internal static string _(int id, params object[] args) => string.Format(StringResolver.Lookup(id), args);
    }
}
