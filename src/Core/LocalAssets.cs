using Microsoft.UI.Xaml.Media;

namespace GalriTo.Core;

public static class LocalAssets
{
    // No font file ships.
    public static FontFamily Family { get; } = new("Segoe UI");
}
