/*
 * Builds a square icon button of the given size, with a font glyph, a tooltip label and a click
 * that calls the given action.
 */
using Microsoft.UI.Xaml.Controls;

namespace GalriTo.Controls;

public static class DownloadActionPanel
{
    public static Button Icon(string glyph, string label, Action onClick, double size)
    {
        var button = new Button { Width = size, Height = size, Padding = new(0), Content = new FontIcon { Glyph = glyph } };
        ToolTipService.SetToolTip(button, label);
        button.Click += (_, _) => onClick();
        return button;
    }
}
