using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Translation
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Custom result for rendering text runs using the translation engine in WPF.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Content")]
    public class TranslatedRun : Run
    {
        #region Fields

        /// <summary>
        ///     Backing data for the translation block.
        /// </summary>
        private TranslationData m_Data;

        /// <summary>
        ///     The context of the translation.
        /// </summary>
        private string m_Context;

        /// <summary>
        ///     The id used for the current translation.
        /// </summary>
        private string m_Id;

        #endregion

        #region Constructors

        /// <summary>
        ///     Instantiates a translation run object.
        /// </summary>
        public TranslatedRun()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets/sets the context of the translation.
        /// </summary>
        public string Context
        {
            get { return m_Context; }
            set
            {
                m_Context = value;
                // Uses the id of the current translation, or the current Text when none was loaded yet.
                UpdateData(m_Id ?? Text);
            }
        }

        private void UpdateData(string id)
        {
            if (m_Data != null)
            {
                // Unsubscribed and disposed before the replacement, so old data cannot overwrite
                // Text later.
                m_Data.PropertyChanged -= OnTranslationDataPropertyChanged;
                m_Data.Dispose();
            }

            // load the data
            m_Id = id;
            m_Data = new TranslationData(id, Context);
            // Text is set before subscribing, so this first value raises no callback.
            Text = m_Data.Value;

            m_Data.PropertyChanged += OnTranslationDataPropertyChanged;
        }

        private void OnTranslationDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the value property change copies the new translation into Text.
            if (e.PropertyName == StringResolver.GetString(-758237430))
            {
                Text = m_Data.Value;
            }
        }

        /// <summary>
        ///     Gets/sets the description of the run.
        /// </summary>
        public string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        #endregion

        #region Fields

        /// <summary>
        ///     Access to the content dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(StringResolver.GetString(-758237299), typeof(string), typeof(TranslatedRun),
            new FrameworkPropertyMetadata(null, OnContextChanged));

        #endregion

        #region Methods

        private static void OnContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TranslatedRun run = (TranslatedRun)d;

            string txt = e.NewValue as string;
            // A null Content leaves the current data and text as they are.
            if (txt != null)
            {
                run.UpdateData(txt);
            }
        }



        #endregion
    }
}
