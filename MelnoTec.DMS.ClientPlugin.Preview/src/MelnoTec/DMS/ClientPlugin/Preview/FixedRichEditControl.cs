/*
 * Rich-edit control that logs exceptions from view refreshes instead of letting them propagate,
 * and exposes HasErrors so bound UI can react.
 */
using System;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraRichEdit.Internal;

namespace MelnoTec.DMS.ClientPlugin.Preview;

    internal class FixedRichEditControl : RichEditControl
    {
        bool m_hasErrors;

        public FixedRichEditControl()
        {
        }

        protected override void RefreshView(RefreshAction refreshAction)
        {
            try
            {
                base.RefreshView(refreshAction);
            }
            catch (Exception e)
            {
                MelnoTec.Common.Logging.WriteException(e);
                HasErrors = true;
            }
        }

        /// <summary>
        /// Raises change notification when set; only the refresh catch sets it, and nothing here
        /// resets it to false.
        /// </summary>
        public bool HasErrors
        {
            get { return m_hasErrors; }
            private set
            {
                m_hasErrors = value;
                RaisePropertyChanged("HasErrors");
            }
        }
    }
