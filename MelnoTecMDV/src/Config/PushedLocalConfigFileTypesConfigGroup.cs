/*
 * Push settings group with a single value, PreferOpen, a list of file extensions converted by
 * PreferOpenValueConverter.
 */
using System.Collections.ObjectModel;

namespace TorroNix.Config
{
    class PushedLocalConfigFileTypesConfigGroup : PushGroup
    {
        private readonly JsonConfigPushValue<ObservableCollection<string>> m_PreferOpen;

        public PushedLocalConfigFileTypesConfigGroup(PushGroup parent, string name)
            : base(parent, name)
        {
            // The default string is split on ';' into seven extensions: doc, docx, xls, xlsx, msg,
            // ppt and pptx.
            m_PreferOpen = new JsonConfigPushValue<ObservableCollection<string>>(this, "PreferOpen",
                new ObservableCollection<string>("doc;docx;xls;xlsx;msg;ppt;pptx".Split(';')), new PreferOpenValueConverter());
        }

        public JsonConfigPushValue<ObservableCollection<string>> PreferOpen { get { return m_PreferOpen; } }
    }
}
