using System;
using System.Windows;

namespace MelnoTec.Common.WPF.Translation
{
    /// <summary>
    /// Weak event manager for <see cref="ITranslation.LanguageChanged"/>: listeners are held weakly,
    /// so a translated text does not stay alive because the translator knows it.
    /// </summary>
    internal class LanguageChangedWeakEventManager : WeakEventManager
    {
        /// <summary>
        /// Private so that every instance comes from CurrentManager, which registers it with the
        /// base class.
        /// </summary>
        private LanguageChangedWeakEventManager()
        {
        }

        public static void AddListener(ITranslation source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(ITranslation source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private static LanguageChangedWeakEventManager CurrentManager
        {
            get
            {
                // The base class keeps its managers per thread, so a listener added on another
                // thread gets a separate manager there.
                var manager = (LanguageChangedWeakEventManager)GetCurrentManager(typeof(LanguageChangedWeakEventManager));
                if (manager == null)
                {
                    manager = new LanguageChangedWeakEventManager();
                    SetCurrentManager(typeof(LanguageChangedWeakEventManager), manager);
                }
                return manager;
            }
        }

        /// <summary>
        /// The base class calls this when the first listener for a source is added. It calls
        /// StopListening when the last listener goes or the source is collected.
        /// </summary>
        protected override void StartListening(object source)
        {
            ((ITranslation)source).LanguageChanged += OnLanguageChanged;
        }

        protected override void StopListening(object source)
        {
            ((ITranslation)source).LanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // Hands the event to every listener still alive for this sender.
            DeliverEvent(sender, e);
        }
    }
}
