/*
 * Shows the status label and icon for an item dragged over the drop target. Setting State to a
 * combination of DndState flags recomputes both. SetupByState turns the flags into an icon path, a
 * numeric state index and single, versioning and archive flags. GetStatusText then turns these
 * into a translated sentence.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using System.Windows;

namespace TorroNix.Views;

/// <summary>
/// Interaktionslogik für DnDStatus.xaml
/// Zeigt das Status-Icon beim Drop (DragNDrop) in die MelveVo per Hover
/// </summary>
public partial class DnDStatus
{
    #region private fields

    private DndState _state;
    #endregion

    #region Constructors

    public DnDStatus()
    {
        InitializeComponent();
    }

    #endregion

    #region public properties
    /// <summary>
    /// Gets or sets the state.
    /// </summary>
    /// <value>The state.</value>
    public DndState State
    {
        get { return _state; }
        set
        {
            // Only a changed value runs SetupByState, so assigning the field's current or default
            // value again leaves the label and icon as they are.
            if (value != _state)
            {
                this._state = value;
                SetupByState();
            }
        }
    }

    /// <summary>
    /// Setups the by state.
    /// </summary>
    private void SetupByState()
    {
        // With these defaults, index 0 produces empty text, and single stays true unless a
        // multi-item or mixed case clears it.
        string icon = string.Empty;
        int stateIndex = 0;
        bool _versioning = false;
        bool _archive = false;
        bool _single = true;

        // Update takes precedence over the add, copy, link and move analysis and uses index 1.
        // CreateVersion switches to the version icon, and CreateArchive is honoured only inside
        // that branch.
        if (_state.HasFlag(DndState.Update))
        {
            // Name wird ersetzt ( Datei gleichen Names wird ersetzt / Versionierung
            icon = "Icons/Dnd/ReplaceVersion.png";
            stateIndex = 1;
            if (_state.HasFlag(DndState.CreateVersion))
            {
                _versioning = true;
                icon = "Icons/Dnd/AddVersion.png";
                if (_state.HasFlag(DndState.CreateArchive))
                {
                    _archive = true;
                    icon = "Icons/Dnd/ReplaceArchive.png";
                }
            }
        }
        else
        {
            bool boFile = false;
            bool boFolder = false;
            // Any folder flag without a file flag counts as a folder drop, which is single only
            // when Folders is absent. Folders mixed with files count as neither files nor folders
            // and use the plural form.
            if ((_state & (DndState.Folder | DndState.Folders)) != 0)
            {
                if ((_state & (DndState.File | DndState.Files)) == 0)
                {
                    boFolder = true;
                    _single = _state.HasFlag(DndState.Folders) == false;
                }
                else
                {
                    _single = false;
                }

            }
            else if (_state.HasFlag(DndState.File))
            {
                boFile = true;
            }
            else if (_state.HasFlag(DndState.Files))
            {
                boFile = true;
                _single = false;
            }
            else
            {
                // With no item flag at all, the drop is neither a file nor a folder and uses the
                // plural form.
                _single = false;
            }

            if (_state.HasFlag(DndState.Add))
            {
                // The ternary picks the file, folder or mixed wording. For example, Files with
                // Copy gives boFile true, single false, index 5 and the plural form.
                stateIndex = boFile ? 2 : ((boFolder) ? 3 : 4);
                icon = "Icons/Dnd/Add.png";
            }
            else if (_state.HasFlag(DndState.Copy))
            {
                stateIndex = boFile ? 5 : ((boFolder) ? 6 : 7);
                icon = "Icons/Dnd/Copy.png";
            }
            else if (_state.HasFlag(DndState.Link))
            {
                // Link uses a single index whatever the kind of item.
                stateIndex = 11;
                icon = "Icons/Dnd/Link.png";
            }
            else
            {
                // With none of Add, Copy or Link set, the drop is treated as a move.
                stateIndex = boFile ? 8 : ((boFolder) ? 9 : 10);
                icon = "Icons/Dnd/Move.png";
            }

            // The versioning flags replace the operation's icon but keep its text index. For
            // example, Add with CreateVersion and CreateArchive shows the add-archive icon and
            // appends both suffixes to the add text.
            if (_state.HasFlag(DndState.CreateVersion))
            {
                _versioning = true;
                icon = "Icons/Dnd/AddVersion.png";
                if (_state.HasFlag(DndState.CreateArchive))
                {
                    _archive = true;
                    icon = "Icons/Dnd/AddArchive.png";
                }
            }
        }

        labelContainer.Text = GetStatusText(stateIndex, _single, _versioning, _archive);
        iconContainer.IconName = icon;
    }

    /// <summary>
    /// Gets the status text.
    /// </summary>
    /// <param name="stateIndex">Index of the state.</param>
    /// <param name="single">if set to <c>true</c> [single].</param>
    /// <param name="versioning">if set to <c>true</c> [versioning].</param>
    /// <param name="archive">if set to <c>true</c> [archive].</param>
    /// <returns></returns>
    private static string GetStatusText(int stateIndex, bool single, bool versioning, bool archive)
    {
        string txt = string.Empty;
        // zur Laufzeit wird die Anzahl an Eintraegen übergeben
        int plural = (single) ? 1 : 2;
        // plural is 1 or 2, so tr.P_ picks the singular or plural form. Any index outside 1 to 11,
        // including the default 0, leaves txt empty.
        switch (stateIndex)
        {
            case 1:
                txt = tr._("MelveVo wird neu geladen");
                break;
            case 2:
                txt = tr.P_("Datei in MelveVo hinzufuegen", "Datei in MelveVo hinzufuegen", plural);
                break;
            case 3:
                txt = tr.P_("Ordner in MelveVo hinzufuegen", "Ordner in MelveVo hinzufuegen", plural);
                break;
            case 4:
                txt = tr.P_("Datein in MelveVo hinzufuegen", "Datein in MelveVo hinzufuegen", plural);
                break;
            case 5:
                txt = tr.P_("Datei zu MelveVo kopieren", "Datei zu MelveVo kopieren", plural);
                break;
            case 6:
                txt = tr.P_("Ordner zu MelveVo kopieren", "Ordner zu MelveVo kopieren", plural);
                break;
            case 7:
                txt = tr.P_("Dateien zu MelveVo kopieren", "Dateien zu MelveVo kopieren", plural);
                break;
            case 8:
                txt = tr.P_("Datei in MelveVo verschieben", "Datei in MelveVo verschieben", plural);
                break;
            case 9:
                txt = tr.P_("Ordner in MelveVo verschieben", "Ordner in MelveVo verschieben", plural);
                break;
            case 10:
                txt = tr.P_("Dateien in MelveVo verschieben", "Dateien in MelveVo verschieben", plural);
                break;
            case 11:
                txt = tr._("In MelveVo verlinken");
                break;
        }

        // The archive suffix is added only together with versioning. For example, index 5 with
        // both flags gives the copy text followed by the versioning suffix and the archive-rule
        // suffix.
        if (versioning)
        {
            txt = txt + " " + tr._("mit Versionierung");
            if (archive)
            {
                txt = txt + " und " + tr._("Abloseregel anwenden");
            }
        }

        return txt;
    }
    #endregion
}
