/*
 * Edits one server connection's menu-bar background image and highlight colour as a node in the
 * configuration tree. Editing is gated by a named server lock. Acquiring it downloads the server's
 * stored image into a temp file and reads the stored colour. Until save, picking, reverting and
 * rolling back only change local state: the pending upload path, the reset flag and Color. Saving
 * pushes those changes to the server and reloads from it. While no lock is held,
 * BackgroundImageManager change events refresh the shown image and colour. Palettes offers the
 * standard colours plus a gradient built from the current image's main colours.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using TorroNix.HomeView;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI;
using System.IO;
using System.Drawing;
using MelnoTec.DMS.Connection;
using MelnoTec.SME.GUI.Progress;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Media;
using DevExpress.Xpf.Editors;

namespace TorroNix.Config
{
    internal class MenuBackgroundItem : ConfigTreeItemBase
    {
        private ServerConfigItem m_parent;
        private EntryLock m_Lock;
        /// <summary>
        /// Temp-file path of the image last downloaded from the server, or null when the server has
        /// none; rollback returns to it.
        /// </summary>
        private string m_currImageFile;
        /// <summary>
        /// Local file picked but not yet saved; it wins over m_currImageFile for the palette and
        /// causes an upload on save.
        /// </summary>
        private string m_uploadFile;
        /// <summary>
        /// Set only by revert-to-default so that save removes the server file; picking, rollback
        /// and loading clear it.
        /// </summary>
        private bool m_resetFile;
        private ColorPalette m_imgColors;
        /// <summary>
        /// Colour last known from the server; Color is compared against it to detect a colour
        /// change.
        /// </summary>
        private System.Windows.Media.Color? m_srvColor;
        /// <summary>
        /// The tree id is the parent's id, the separator and "menu.bg", so it is unique per server
        /// connection.
        /// </summary>
        public MenuBackgroundItem(ServerConfigItem parent) : base(parent, parent.Id + TreeIdSeperator + "menu.bg", tr._("Menüleiste"))
        {
            m_parent = parent;
            IconName = "backgroundimages";
            LockId = "ShowBackground";

            // Picking is possible only while the lock is held. Reverting also needs a downloaded
            // server image and no reset already pending.
            PickNewImageCommand = new DevExpress.Mvvm.DelegateCommand(PerformPickNewImage, () => HasLock);

            RevertToDefaultCommand = new DevExpress.Mvvm.DelegateCommand(PerformRevertToDefault,
                () => !m_resetFile && !string.IsNullOrEmpty(m_currImageFile) && HasLock);

            // Shows the connection-specific image if there is one, else the global default image.
            BackgroundImage = BackgroundImageManager.GetConnectionImage(m_parent.Connection) ?? BackgroundImageManager.BackgroundImage;
            // Both start from the same value, so the colour does not count as changed until the
            // user edits it.
            m_srvColor = Color = BackgroundImageManager.GetConnectionHighlight(m_parent.Connection);

            UpdatePalettes();

            // A null source subscribes to the static event through weak references, so the manager
            // does not keep this item alive.
            System.Windows.WeakEventManager<BackgroundImageManager,
                DataEventArgs<SystemConnection>>.AddHandler(null, "BackgroundChanged", BackgroundChanged);

            System.Windows.WeakEventManager<BackgroundImageManager,
                DataEventArgs<SystemConnection>>.AddHandler(null, "HighlightChanged", HighlightChanged);
        }

        public override int SortIndex => 40;

        private void BackgroundChanged(object sender, DataEventArgs<SystemConnection> e)
        {
            // While the lock is held, the item shows pending edits, so outside changes are ignored
            // to avoid overwriting them.
            if (m_Lock != null) return;

            BackgroundImage = BackgroundImageManager.GetConnectionImage(m_parent.Connection) ?? BackgroundImageManager.BackgroundImage;
        }

        private void HighlightChanged(object sender, DataEventArgs<SystemConnection> e)
        {
            if (m_Lock != null) return;

            Color = BackgroundImageManager.GetConnectionHighlight(m_parent.Connection);
        }

        public override System.Windows.FrameworkElement EditControl
            => new TorroNix.Config.Views.MenuBackground { DataContext = this };

        /// <summary>
        /// True if an upload or reset is pending, or if the colour differs from the server colour;
        /// otherwise the base result is used.
        /// </summary>
        public override bool HasChanged
        {
            get
            {
                if (!string.IsNullOrEmpty(m_uploadFile) ||
                    m_resetFile)
                    return true;

                if (m_srvColor != Color)
                    return true;

                return base.HasChanged;
            }
        }

        public DevExpress.Mvvm.DelegateCommand PickNewImageCommand { get; set; }
        public String BackgroundImage
        {
            get => GetProperty(() => BackgroundImage);
            set
            {
                if (SetProperty(() => BackgroundImage, value))
                {
                    // IsDefaultImage is derived from BackgroundImage, so the view is told it may
                    // have changed too.
                    RaisePropertyChanged("IsDefaultImage");
                }
            }
        }

        public PaletteCollection Palettes
        {
            get => GetProperty(() => Palettes);
            set => SetProperty(() => Palettes, value);
        }

        public System.Windows.Media.Color? Color 
        {
            get => GetProperty(() => Color);
            set {
                // Fully transparent black counts as "no colour" and becomes null. It is checked
                // first because the next branch would otherwise turn it into opaque black.
                if (value.HasValue && value.Value == System.Windows.Media.Color.FromArgb(0x00, 0x00, 0x00, 0x00))
                {
                    SetProperty(() => Color, null);
                    return;
                }

                // Any other non-opaque colour keeps its RGB with alpha forced to 255. For example,
                // ARGB(0x80,10,20,30) becomes RGB(10,20,30).
                if (value.HasValue && value.Value.A != 0xff)
                {
                    SetProperty(() => Color, System.Windows.Media.Color.FromRgb(value.Value.R, value.Value.G, value.Value.B));
                    return;
                }

                SetProperty(() => Color, value);
            }
        }

        public bool IsDefaultImage => BackgroundImage == BackgroundImageManager.BackgroundImage;


        /// <summary>
        /// Replaces all pending state with the server's current state. It runs inside a progress
        /// job and reports through pw.Progress.
        /// </summary>
        private void LoadCurrentImage(IProgressParentWindow pw)
        {
            m_uploadFile = null;
            m_resetFile = false;

            var info = m_parent.Connection.GetServerInformations();
            m_srvColor = null;
            string colorString = null;
            // The stored colour is parsed as an HTML colour with alpha dropped; a missing or
            // unparsable value leaves m_srvColor null.
            if (info.Configuration?.Configuration.TryGetValue("DMSCLIENTCOLOR", out colorString) == true)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(colorString))
                    {
                        var oldColor = System.Drawing.ColorTranslator.FromHtml(colorString);
                        m_srvColor = System.Windows.Media.Color.FromRgb(oldColor.R, oldColor.G, oldColor.B);
                    }
                }
                catch { }
            }

            string loadedFile = null;
            // A missing configuration or key is treated the same as an empty file entry.
            if (info.Configuration?.Configuration.TryGetValue("DMSCLIENTFILE", out loadedFile) != true)
                loadedFile = null;
            if (string.IsNullOrWhiteSpace(loadedFile))
            {
                m_currImageFile = null;

                BackgroundImage = BackgroundImageManager.BackgroundImage;
                UpdateImagePalette();
                return;
            }

            // Each load writes to a new temp file, whose path is added to Program.TempFiles.
            var tmpPath = Path.GetTempFileName();
            Program.TempFiles.Add(tmpPath);

            // The configuration value is a hex string that is turned into the file's identifier;
            // the download is tied to LockId.
            using (var f = File.OpenWrite(tmpPath))
                m_parent.Connection.ContentConnection.DownloadToStream(pw.Progress, LockId, null, f, UtilityFunctions.FromHexString(loadedFile), false);

            BackgroundImage = tmpPath;
            m_currImageFile = tmpPath;
            pw.Progress.Status(-1, tr._("Bild geladen"));
            UpdateImagePalette();
        }

        /// <summary>
        /// Works as a toggle: without the lock it acquires the lock and loads; with the lock it
        /// releases it, after offering to save.
        /// </summary>
        public override void PerformAquireLock()
        {
            if (!HasLock)
            {
                try
                {
                    // A leftover lock object is released first so that only one lock is held at a
                    // time.
                    if (m_Lock != null)
                        PerformReleaseLock();

                    // The lock is taken before loading, so the downloaded state is the one
                    // protected by the lock.
                    m_Lock = m_parent.Connection.AcquireNamedLock(LockId);
                    base.PerformAquireLock();

                    ProgressWrapper.RunJob(m_parent.Model.HelperService,
                            tr._("Hintergrund wird geladen..."), (pw) =>
                            {
                                LoadCurrentImage(pw);
                            }, ProgressWindow.Options.NoCancel);
                }
                catch (Exception ex)
                {
                    // Any failure during acquiring or loading drops the lock again; for
                    // FILE_NOT_FOUND the server's sub-message is shown.
                    PerformReleaseLock();

                    if (ex is DMSException e &&
                        e.Type == RequestResultType.FILE_NOT_FOUND)
                    {
                        ShowError(tr._("Eine benötigte Datei wird gerade editiert: {0})", e.SubMessage));
                    }
                    else
                        ShowError(tr._("Eine Datei wird gerade editiert: {0})", ex.Message));
                }
            }
            else
            {
                var selected = Model.SelectedTreeItem;

                // Unsaved edits in this item or its children must be saved or declined before the
                // lock can go. Cancelling keeps the lock.
                if (IsCandidateOrCandidateIsChild(selected))
                {
                    if (selected.HasChanged)
                    {
                        if (!Model.AskForSave(selected, false))
                        {
                            return;
                        }
                        else
                        { // Rollback if changes are left -> probably unsaveable entries -> avoid endless exception
                            if (selected.HasChanged) selected.PerformRollback();
                        }
                    }
                }

                PerformReleaseLock();
            }
        }

        public override bool PerformReleaseLock()
        {
            try
            {
                if (m_Lock != null)
                {
                    // If Release throws, m_Lock stays set, the error is shown and false is
                    // returned.
                    m_Lock.Release(false);
                    m_Lock = null;
                }

                return base.PerformReleaseLock();
            }
            catch (Exception ex)
            {
                ShowError(tr._("Datei konnte nicht freigegeben werden: {0})", ex.Message));
                return false;
            }
        }

        private void PerformPickNewImage()
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = tr._("Bilder") + "|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;

            if (dlg.ShowDialog() == true)
            {
                var fileName = dlg.FileName;
                // Only records the path and refreshes the palette; the upload itself waits for
                // PerformSave.
                ProgressWrapper.RunJob(m_parent.Model.HelperService,
                    tr._("Bild laden..."), (pw) =>
                    {
                        BackgroundImage = m_uploadFile = fileName;
                        m_resetFile = false;
                        UpdateImagePalette();
                    }, ProgressWindow.Options.NoCancel);
            }
        }

        /// <summary>
        /// Restores the state from the last load: the server image or default, and the server
        /// colour.
        /// </summary>
        public override void PerformRollback()
        {
            m_resetFile = false;
            m_uploadFile = null;
            BackgroundImage = m_currImageFile ?? BackgroundImageManager.BackgroundImage;
            Color = m_srvColor;
            UpdateImagePalette();
        }

        /// <summary>
        /// Marks the server image for removal and previews the default image with no colour.
        /// Nothing reaches the server until save.
        /// </summary>
        public override void PerformRevertToDefault()
        {
            m_resetFile = true;
            m_uploadFile = null;
            BackgroundImage = BackgroundImageManager.BackgroundImage;
            Color = null;
            UpdateImagePalette();
        }

        public override void PerformSave(bool allowException)
        {
            try
            {
                ProgressWrapper.RunJob(m_parent.Model.HelperService,
                        tr._("Einstellungen werden gespeichert..."), (pw) =>
                        {

                            // A pending upload wins over a pending reset; if neither is pending,
                            // the image is left as it is.
                            if (!string.IsNullOrEmpty(m_uploadFile))
                            {
                                using (var f = File.OpenRead(m_uploadFile))
                                    m_parent.Connection.UpdateFile(pw.Progress, LockId, f);
                            }
                            else if (m_resetFile)
                            {
                                m_parent.Connection.ContentConnection.RemoveFile(LockId, true);
                            }

                            // Written only when the colour changed. A null colour sends a null
                            // value, and any other colour is sent as an opaque HTML colour string.
                            if (m_srvColor != Color)
                            {
                                m_parent.Connection.SetConfigurationStrings(new Dictionary<string, string> {
                                    { "DMSCLIENTCOLOR", Color.HasValue ? System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(255, Color.Value.R, Color.Value.G, Color.Value.B)) : null},
                                });
                            }

                            // Reloading afterwards clears the pending flags and makes the server
                            // values the new baseline.
                            LoadCurrentImage(pw);
                        }, ProgressWindow.Options.NoCancel);
            }
            catch (Exception ex)
            {
                // allowException lets a caller that saves several items handle the failure itself;
                // otherwise it is shown here.
                if (allowException) throw;
                ShowSaveError(ex.Message);
            }
        }

        private void UpdateImagePalette()
        {
            // With no image at all there is no image palette, only the standard one.
            if (m_currImageFile == null && m_uploadFile == null)
            {
                m_imgColors = null;
                UpdatePalettes();
                return;
            }

            try
            {
                // The pending upload is used before the downloaded image. A file that cannot be
                // loaded as a bitmap just yields no image palette.
                var colors = MeanColorCalculator.CalculateMainColors(
                    (Bitmap)System.Drawing.Image.FromFile(m_uploadFile ?? m_currImageFile));

                m_imgColors = ColorPalette.CreateGradientPalette(tr._("Mein Bild"), new ColorCollection(colors));
            }
            catch
            {
                m_imgColors = null;
            }

            UpdatePalettes();
        }

        /// <summary>
        /// Rebuilds the palette list with the image palette, if any, first and the standard colours
        /// after it.
        /// </summary>
        private void UpdatePalettes()
        {
            var list = new List<ColorPalette>();
            if (m_imgColors != null)
                list.Add(m_imgColors);

            list.Add(new CustomPalette(tr._("Standard"), PredefinedColorCollections.Standard));

            Palettes = new PaletteCollection(tr._("Verfügbare Farben"), list.ToArray());
        }
    }
}
