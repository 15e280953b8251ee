/*
 * A progress bar whose full mark is 1, matching the 0 to 1 fractions of DownloadItem.Progress.
 */
using Microsoft.UI.Xaml.Controls;

namespace GalriTo.Controls;

public sealed class SimpleProgressBar : ProgressBar
{
    public SimpleProgressBar() => Maximum = 1;
}
