using System;
using System.ComponentModel;
using System.Windows;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Translation
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Provides the translated value of an id with optional context and notifies about
    ///     changes when the language changes.
    /// </summary>
    internal class TranslationData : IWeakEventListener, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        ///     Id of the text to be translated.
        /// </summary>
        private readonly string m_Id;

        /// <summary>
        ///     The context of the translation.
        /// </summary>
        private string m_Context;

        #endregion

        #region Constructors

        /// <summary>
        ///     Instantiates the translation data and listens to language changes.
        /// </summary>
        /// <param name="id">Id of the text to be translated.</param>
        /// <param name="context">The context of the translation.</param>
        public TranslationData(string id, string context)
        {
            // The id is fixed; only the context can change later.
            m_Id = id;
            m_Context = context;
            // With no translator instance, nothing is subscribed and Value returns the id
            // unchanged.
            if (MelnoTec.Common.tr.Instance != null)
            {
                // A weak listener, so this object does not keep the translator from being
                // collected, or the other way round.
                LanguageChangedWeakEventManager.AddListener(MelnoTec.Common.tr.Instance, this);
            }
        }

        /// <summary>
        ///     Finalizes the translation data.
        /// </summary>
        ~TranslationData()
        {
            // The finalizer passes false, so the listener is removed only through an explicit
            // Dispose.
            Dispose(false);
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        ///     Stops listening to language changes.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Stops listening to language changes when disposing.
        /// </summary>
        /// <param name="disposing">Whether the call comes from <see cref="Dispose()" />.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && MelnoTec.Common.tr.Instance != null)
            {
                LanguageChangedWeakEventManager.RemoveListener(MelnoTec.Common.tr.Instance, this);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the translated value - the id itself if no translation is available.
        /// </summary>
        public string Value
        {
            get
            {
                if (MelnoTec.Common.tr.Instance != null)
                {
                    // A blank context uses the plain lookup instead of the context lookup.
                    if (!string.IsNullOrWhiteSpace(m_Context))
                    {
                        return MelnoTec.Common.tr.Instance.Translate(m_Context, m_Id);
                    }

                    return MelnoTec.Common.tr.Instance.Translate(m_Id);
                }

                return m_Id;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Receives the language changed events.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Returning false for other managers lets WPF report an event that was not handled.
            if (managerType == typeof(LanguageChangedWeakEventManager))
            {
                OnLanguageChanged(sender, e);
                return true;
            }

            return false;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // Raises a change for the value property, so bindings read Value again and get the new
            // language.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringResolver.GetString(-758237430)));
        }

        /// <summary>
        ///     Changes the context of the translation and notifies about the changed value.
        /// </summary>
        /// <param name="context">The new context of the translation.</param>
        internal void UpdateContext(string context)
        {
            m_Context = context;
            // A context change is treated like a language change, so bindings reload the value.
            OnLanguageChanged(this, null);
        }

        #endregion

        #region Events

        /// <summary>
        ///     Raised when the translated value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
