using DevExpress.Mvvm;

namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// A value of a selection field while its configuration is edited: text, icon name and position;
    /// it has changes when it is new or any of them differs from what was loaded.
    /// </summary>
    internal class SelectionEntry : ViewModelBase
    {
        private readonly string m_InitialText;
        private readonly string m_InitialImageName;
        private readonly int m_InitialPosition;
        private readonly bool m_IsNew;

        public SelectionEntry(string text, string imageName, bool isNew, int position)
        {
            Text = m_InitialText = text;
            ImageName = m_InitialImageName = imageName;
            Position = m_InitialPosition = position;
            m_IsNew = isNew;
        }

        public string Text
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string ImageName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public int Position
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public bool HasChanges => m_IsNew || Text != m_InitialText || ImageName != m_InitialImageName || Position != m_InitialPosition;
    }
}
