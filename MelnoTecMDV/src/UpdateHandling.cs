/*
 * Checks a web service for a newer application version, keeps the result as bindable state and
 * offers it to the user. CheckForUpdates fetches and validates the update dictionary, compares its
 * Name with the running version, and stores it together with UpdateAvailable. When the check is
 * manual or the display date has been reached, it schedules ShowUpdateInformation on the window.
 * ShowUpdateInformation reads the same stored dictionary later, so it does nothing until a check
 * has found a higher version. Every property change goes through update_Property, and
 * LastUpdateCheck is stamped after each attempt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using MelnoTec.Common;

using MelnoTec.SME.GUI.Progress;

namespace TorroNix
{
    class UpdateHandling : Singleton<UpdateHandling>, INotifyPropertyChanged
    {
        public UpdateHandling()
        {
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The last update dictionary that passed validation and named a higher version; it is null
        /// until then, and ShowUpdateInformation returns early while it is null.
        /// </summary>
        private Dictionary<string, string> _update_info;

        /// <summary>
        /// When true, the scheduled display ends without showing the dialog.
        /// </summary>
        private bool userinterface_skip;


        /// <summary>
        /// The getter and setter are a pair of methods; the setter raises PropertyChanged with the
        /// name "update_info".
        /// </summary>
        private Dictionary<string, string> update_info()
        {
            return _update_info;
        }
        
        private void update_info(Dictionary<string, string> value)
        {
            this._update_info = value;
            this.update_Property(nameof(update_info));
        }


        bool _update_available;
        public bool UpdateAvailable
        {
            get
            {
                return _update_available;
            }
            set
            {
                _update_available = value;
                update_Property(nameof(UpdateAvailable));
            }
        }

        private DateTime? _last_update_check;
        public DateTime? LastUpdateCheck
        {
            get
            {
                return this._last_update_check;
            }
            set
            {
                this._last_update_check = value;
                update_Property(nameof(LastUpdateCheck));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name; with no subscribers nothing happens.
        /// </summary>
        private void update_Property(string p)
        {
            if (PropertyChanged is not null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        /// <summary>
        /// manual marks a check the user asked for: only then are "no newer version" results and
        /// errors reported in message boxes, and the dialog is shown even if the window is hidden
        /// or cannot take focus. Automatic checks stay silent and only log exceptions.
        /// </summary>
        public void CheckForUpdates(ParentWindowEx wnd, bool manual)
        {
            try
            {
                var info = this.query_UpdateInformation();

                // A response that lacks Name, portable-dl or msi is treated as a failure and ends
                // in the catch block.
                if (!info.IsValidUpdateInformation())
                {
                    throw new Exception(tr._("Ungültige Antwort erhalten"));
                }

                var current_version = new CKVersion(UtilityFunctions.ApplicationVersion);
                var update_version = new CKVersion(info["Name"]);

                if (update_version.IsHigher(current_version) == true)
                {
                    // The default display date is one day ahead, so without a DisplayUntil entry
                    // an automatic check records the update but does not open the dialog.
                    DateTime til = DateTime.Now.AddDays(1);

                    if (info.TryGetValue("DisplayUntil", out string til_s))
                    {
                        // When parsing fails, TryParseExact sets til to DateTime.MinValue, so an
                        // empty or malformed DisplayUntil counts as already reached and the dialog
                        // is shown. The invariant short pattern expects month/day/year separated
                        // by slashes.
                        DateTime.TryParseExact(til_s, CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out til);
                    }

                    UpdateAvailable = true;
                    this.update_info(info);

                    // messagebox nur anzeigen,
                    // - wenn gewünscht
                    // oder
                    // - wenn sie angezeigt werden soll (interval erreicht/überschritten) und
                    // - die applikation angezeigt werden darf (sichtbar und im Vordergrund), ansonsten
                    //   wird der Aufruf zeitverzögert erneut eingestellt

                    if (manual || til <= DateTime.Now.Date)
                    {
                        // act is declared before it is assigned so the lambda can queue itself
                        // again. It runs on the window, and while the window is hidden or cannot
                        // take focus it waits ten seconds on a thread-pool thread and retries,
                        // until the dialog can be shown.
                        Action act = null;
                        act = () =>
                        {
                            // A manual check skips the visibility test because the user asked for
                            // the result.
                            if (manual || (wnd.Visible && wnd.CanFocus))
                            {
                                if (this.userinterface_skip == false)
                                {
                                    this.ShowUpdateInformation(wnd);
                                }
                                return;
                            }

                            ThreadPool.QueueUserWorkItem((_) =>
                            {
                                Thread.Sleep(10000);
                                try
                                {
                                    // Any exception from posting back to the window is swallowed,
                                    // which ends the retry chain.
                                    wnd.InvokeAsync(act);
                                }
                                catch
                                {
                                }
                            });
                        };

                        wnd.InvokeAsync(act);
                    }
                }
                else
                {
                    if (manual)
                    {
                        Message.Info(wnd, tr._("Es konnten keine neueren Versionen gefunden werden"));
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                if (manual)
                {
                    Message.ErrorBox(wnd, tr._("Prüfen auf neue Version nicht möglich:\n\n'{0}'", ex.Unwrap().Message));
                }
            }
            finally
            {
                // This runs on success and failure alike, so the timestamp marks the last attempt,
                // not the last successful check.
                this.LastUpdateCheck = DateTime.Now;
            }
        }

        /// <summary>
        /// Chooses the request language and optional parameters, fetches the response and returns
        /// it as a dictionary. A trusted signature is recorded by adding a "signature" key;
        /// otherwise the known keys are reset to placeholder values and no such key is added.
        /// </summary>
        private Dictionary<string, string> query_UpdateInformation()
        {
            // determine which language flags to set for the request
            string language = TranslationManager.CurrentCulture?.TwoLetterISOLanguageName;
            // Falls back to DefaultLanguage when no culture is set or its two-letter code is not
            // in SupportedLanguages; the comparison ignores case.
            if (string.IsNullOrWhiteSpace(language) || !TranslationManager.SupportedLanguages.Any(a => a.Equals(language, StringComparison.OrdinalIgnoreCase)))
            {
                language = TranslationManager.DefaultLanguage;
            }

            var values = new Dictionary<string, object>();
            // allowedUpdate is sent only when Helper.AllowedUpdate has a value.
            if (Helper.AllowedUpdate.HasValue)
            {
                values["allowedUpdate"] = Helper.AllowedUpdate.ToString();
            }
            string response = UpdateInformationLoader.LoadUpdateInformation("https://updates.example/api/updateinformation", Helper.UpdateId, System.Windows.Forms.Application.ProductVersion, language.ToLower(), values, out bool trusted);

            Dictionary<string, string> info = response.ParseToUpdateInformation();

            if (trusted)
            {
                // Add throws if the response already held a "signature" key, and CheckForUpdates
                // then catches and logs that exception.
                info.Add("signature", string.Empty);
            }
            else
            {
                info.SetUpdateInformationDefaults();
            }

            return info;
        }

        /// <summary>
        /// Shows the stored update in a dialog and passes it the follow-up action. When
        /// Program.InstalledWithSetup is true and the dictionary has a signature key, the action
        /// downloads and installs through DownloadHelper; otherwise it starts a process for the
        /// LinkName value.
        /// </summary>
        public void ShowUpdateInformation(ParentWindowEx wnd)
        {
            if (UpdateAvailable == false || this.update_info() == null)
            {
                return;
            }

            bool portable = Program.InstalledWithSetup;

            Action act;
            if (portable && this.update_info().IsValidSignature())
            {
                act = () =>
                {
                    try
                    {
                        var download_helper = new DownloadHelper(wnd, this.update_info().ContainsKey("updateinstaller-params") ? this.update_info()["updateinstaller-params"] : string.Empty);
                        // Downloads the msi entry inside a progress window. ProcessUpdate runs
                        // only after RunJob returns, and any exception from either step is shown
                        // as error 99.
                        ProgressWrapper.RunJob(wnd, tr._("TorroNix download"), new Action<IProgressParentWindow>((win) => { download_helper.DownloadAndPrepareUpdate(win, this.update_info()["msi"]); }), ProgressWindow.Options.DoublifyProgress);
                        download_helper.ProcessUpdate();
                    }
                    catch (Exception ex)
                    {
                        Message.Error(wnd, 99, ex, null, tr._("System Error\n\n'{0}'", ex.Unwrap().Message));
                    }
                };
            }
            else
            {
                act = () =>
                {
                    System.Diagnostics.Process.Start(this.update_info().LinkName());
                };
            }

            UpdateDisplayHelper.ShowUpdateInformation(wnd, this.update_info(), portable, act);
        }
    }
}
