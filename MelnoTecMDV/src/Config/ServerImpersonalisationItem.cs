/*
 * Shows the active impersonalisation tokens of one server connection and lets the user mark tokens
 * to end. PerformEnd moves the selected token from the displayed Tokens list into tokensToRemove.
 * Nothing reaches the server until PerformSave drops all queued tokens in one call inside a
 * progress job, after which the list is reloaded. UpdateInfos rebuilds both lists, so every
 * refresh (reopening the edit control, rollback, save) discards pending removals. HasChanged stays
 * true while any removal is queued.
 */
using TorroNix.Config.Views;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorroNix.Config
{
    internal class ServerImpersonalisationItem : ConfigTreeItemBase
    {
        /// <summary>
        /// Display adapter for the view. RequesterDisplayName renders as "display (name)", and
        /// Expires uses the short date pattern "d" of the current culture.
        /// </summary>
        public class TokenWrapper
        {
            private ImpersonalisationToken m_Token;

            internal TokenWrapper(ImpersonalisationToken token)
            {
                m_Token = token;
            }

            public ImpersonalisationToken Token => m_Token;

            public string ApplicationName => m_Token.ApplicationName;

            public string RequesterDisplayName => m_Token.RequesterDisplayName + " (" + m_Token.RequesterName + ")";

            public string Expires => m_Token.Expires.ToString("d");
        }

        private SystemConnection m_Connection;

        private Control m_EditControl;

        private ConfigModel m_ConfigModel;

        /// <summary>
        /// Tokens queued for ending but not yet sent; emptied by every UpdateInfos call.
        /// </summary>
        private List<ImpersonalisationToken> tokensToRemove = new List<ImpersonalisationToken>();

        public DelegateCommand EndImpersonalisationCommand { get; private set; }

        public ServerImpersonalisationItem(ServerConfigItem parent, ConfigModel configModel, IEnumerable<ImpersonalisationToken> impersonalisationTokens) : base(parent, parent.Id + TreeIdSeperator + "Tokens", tr._("Active Impersonalisations"))
        {
            m_Connection = parent.Connection;
            m_ConfigModel = configModel;
            IconName = "Content/media/person_32.ico";
            EndImpersonalisationCommand = new DelegateCommand(PerformEnd, CanEnd);
            // Creates the Tokens collection before the view can bind to it.
            InitInfos(impersonalisationTokens);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_EditControl != null)
            {
                m_EditControl.DataContext = null;
                m_EditControl = null;
            }
            base.Dispose(disposing);
        }

        public override int SortIndex => 30;

        public override FrameworkElement EditControl
        {
            get
            {
                // The first access builds the view. Later accesses reload tokens from the server,
                // which silently drops any queued removals.
                if (m_EditControl == null)
                {
                    m_EditControl = new ServerImpersonalisation()
                    {
                        DataContext = this
                    };
                }
                else
                {
                    UpdateInfos();
                }
                return m_EditControl;
            }
        }

        private void UpdateInfos()
        {
            // When disconnected nothing is reloaded, so the displayed list and queued removals are
            // left as they are.
            if (m_Connection.Connected)
            {
                UpdateInfos(m_Connection.GetServerInformations().ImpersonalisationTokens);
            }
        }

        public override bool HasChanged => tokensToRemove.Count > 0;

        public override void PerformSave(bool allowException)
        {
            try
            {
                Action<IProgressParentWindow> action = delegate (IProgressParentWindow pw)
                {
                    // All queued tokens are sent together as one array.
                    m_Connection.ContentConnection.DropImpersonalisationTokens(tokensToRemove.Select(t => t.Token).ToArray());
                };
                ProgressWrapper.RunJob(m_ConfigModel?.HelperService, tr._("Beende Impersonalisations"), action, ProgressWindow.Options.AllowRunInBackground);
                // Reloads from the server, which also clears tokensToRemove. It is skipped if
                // RunJob throws.
                UpdateInfos();
            }
            catch (Exception ex)
            {
                if (allowException)
                {
                    throw;
                }
                ShowSaveError(ex.Message);
            }
        }

        public override void PerformRollback()
        {
            UpdateInfos();
        }

        private void InitInfos(IEnumerable<ImpersonalisationToken> impersonalisationTokens)
        {
            Tokens = new ObservableCollection<TokenWrapper>();
            UpdateInfos(impersonalisationTokens);
        }

        /// <summary>
        /// Null input yields an empty list. The selection always resets to the first token, or null
        /// when none remain.
        /// </summary>
        private void UpdateInfos(IEnumerable<ImpersonalisationToken> tokens)
        {
            Tokens.Clear();
            tokensToRemove.Clear();
            if (tokens != null)
            {
                foreach (ImpersonalisationToken token in tokens)
                {
                    Tokens.Add(new TokenWrapper(token));
                }
            }
            if (Tokens.Count > 0)
            {
                SelectedToken = Tokens[0];
            }
            else
            {
                SelectedToken = null;
            }
        }

        public ObservableCollection<TokenWrapper> Tokens { get; set; }

        public TokenWrapper SelectedToken { get; set; }

        /// <summary>
        /// For example, with tokens A, B, C and B selected, B is queued, the list becomes A, C and
        /// A is selected.
        /// </summary>
        private void PerformEnd()
        {
            TokenWrapper selectedToken = SelectedToken;
            if (selectedToken != null)
            {
                tokensToRemove.Add(selectedToken.Token);
                Tokens.Remove(selectedToken);
            }
            if (Tokens.Count > 0)
            {
                SelectedToken = Tokens[0];
            }
            else
            {
                SelectedToken = null;
            }
        }

        /// <summary>
        /// Enables the end command only while a token is selected.
        /// </summary>
        private bool CanEnd()
        {
            return SelectedToken != null;
        }
    }
}
