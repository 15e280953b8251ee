/*
 * Builds a rounded, left-aligned title pill with bold 22-size text on the BrushCard brush, which
 * App adds to the application resources at launch.
 */
using GalriTo.ViewModels;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace GalriTo.Views.Continue;

public static class ContinuePage
{
    /// <summary>
    /// Reading BrushCard needs OnLaunched to have run first.
    /// </summary>
    public static Border Pill(ShellViewModel shell, string title) => new()
    {
        Background = (Brush)Application.Current.Resources["BrushCard"],
        CornerRadius = new(20),
        Padding = new(20, 8, 20, 8),
        Margin = new(40, 24, 40, 16),
        HorizontalAlignment = HorizontalAlignment.Left,
        Child = new TextBlock { Text = title, FontSize = 22, FontWeight = FontWeights.Bold }
    };
}
