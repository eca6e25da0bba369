/*
 * Holds a text selection and its rectangle for a preview action; the values are written only
 * through the two setter methods and read through the interface properties.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System.Drawing;

internal sealed class PreviewActionParameter : IPreviewActionParameter
{
    private string _selectedText;
    private RectangleF _selectionRect;
    public PreviewActionParameter() { }

    public string SelectedText { get => _selectedText; }
    public RectangleF Area { get => _selectionRect; }

    public void SetSelectedText(string selectedText)
    {
        _selectedText = selectedText;
    }

    public void SetArea(RectangleF selectionRect)
    {
        _selectionRect = selectionRect;
    }
}
