/*
 * Shows the session's download list as one card per item, each with a name, a status line, a
 * progress bar and action icons. The constructor builds the page once, then listens to the
 * download manager's Changed event. Sync decides whether a change can be applied in place or needs
 * a full Rebuild. In-place updates use the controls kept in _rows and refresh progress, status
 * text and, only when the status moved, the icon set. The Unloaded handler detaches from the
 * manager.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using GalriTo.Controls;
using GalriTo.Core;
using GalriTo.Core.Services;
using GalriTo.ViewModels;
using GalriTo.Views.Continue;

namespace GalriTo.Views.Downloads;

/// <summary>
/// Offline downloads: every item has pause/resume/cancel/delete plus direct offline playback.
/// </summary>
public sealed class DownloadsPage : UserControl
{
    private readonly ShellViewModel _shell;
    private readonly StackPanel _list = new() { Spacing = 12, Margin = new Thickness(40, 0, 40, 24) };
    /// <summary>
    /// Maps each download id to the controls of its card, so Sync can update a card without
    /// recreating it.
    /// </summary>
    private readonly Dictionary<string, RowUi> _rows = new();

    public DownloadsPage(ShellViewModel shell)
    {
        _shell = shell;
        FontFamily = LocalAssets.Family;
        Background = (Brush)Application.Current.Resources["BrushBackground"];
        FlowDirection = shell.IsArabic ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.Children.Add(ContinuePage.Pill(shell, shell.T(L10nKey.NavDownloads)));

        var scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = _list
        };
        Grid.SetRow(scroll, 1);
        root.Children.Add(scroll);
        Content = root;
        Rebuild();

        // Downloads may be null, in which case the page shows only the empty message and never
        // refreshes.
        if (shell.Session.Downloads is { } downloads) downloads.Changed += OnChanged;
        // Removes the same handler on Unloaded so the manager no longer calls into a page that has
        // left the tree.
        Unloaded += (_, _) =>
        {
            if (_shell.Session.Downloads is { } dm) dm.Changed -= OnChanged;
        };
    }

    /// <summary>
    /// Changed may be raised off the UI thread, so the update is run directly only when the UI
    /// thread already has access, and queued onto it otherwise.
    /// </summary>
    private void OnChanged()
    {
        if (DispatcherQueue.HasThreadAccess) Sync();
        else DispatcherQueue.TryEnqueue(Sync);
    }

    private void Sync()
    {
        var items = _shell.Session.Downloads?.Items ?? new List<DownloadItem>();
        var ids = items.Select(i => i.Id).ToHashSet();
        // Any added or removed id forces a full Rebuild. For example, items A and B against rows A
        // and C have equal counts, but C is not in ids, so the cards are rebuilt.
        if (items.Count != _rows.Count || _rows.Keys.Any(id => !ids.Contains(id)) ||
            items.Any(i => !_rows.ContainsKey(i.Id))) { Rebuild(); return; }

        // Same set of ids: only the progress, text and icons of existing cards change, and card
        // order is left as built.
        foreach (var item in items)
            if (_rows.TryGetValue(item.Id, out var row))
            {
                row.Bar.Value = item.Progress;
                row.Status.Text = StatusText(item);
                BindIcons(row, item);
            }
    }

    private void Rebuild()
    {
        _list.Children.Clear();
        _rows.Clear();
        var items = _shell.Session.Downloads?.Items ?? new List<DownloadItem>();
        if (items.Count == 0)
        {
            _list.Children.Add(new TextBlock
            {
                Text = _shell.T(L10nKey.DownloadsEmpty),
                FontSize = 18,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 40, 0, 0),
            });
            return;
        }

        // ToList loops over a copy, so the loop does not walk the manager's list directly.
        foreach (var item in items.ToList())
        {
            var border = new Border
            {
                Background = (Brush)Application.Current.Resources["BrushCard"],
                BorderBrush = (Brush)Application.Current.Resources["BrushBorder"],
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(16)
            };
            var sp = new StackPanel { Spacing = 10 };
            sp.Children.Add(new TextBlock { Text = item.Channel.Name, FontWeight = FontWeights.Bold, FontSize = 18 });
            var status = new TextBlock { Foreground = (Brush)Application.Current.Resources["BrushGold"], FontSize = 13 };
            sp.Children.Add(status);
            var bar = new SimpleProgressBar { Height = 8, Value = item.Progress };
            sp.Children.Add(bar);
            var icons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            sp.Children.Add(icons);
            border.Child = sp;
            _list.Children.Add(border);

            var row = new RowUi(bar, status, icons);
            _rows[item.Id] = row;
            status.Text = StatusText(item);
            BindIcons(row, item);
        }
    }

    private void BindIcons(RowUi row, DownloadItem item)
    {
        // Skips rebuilding icons while the status is unchanged. The Count check forces a first
        // build, since a new card's icon panel starts empty.
        if (row.LastStatus == item.Status && row.Icons.Children.Count > 0) return;
        row.LastStatus = item.Status;
        row.Icons.Children.Clear();
        var downloads = _shell.Session.Downloads;
        // With no manager, the panel stays empty, so the Count check retries on the next Sync.
        if (downloads is null) return;

        // Icons depend on status: a Paused item gets resume, cancel and delete, while a Completed
        // item gets play and delete.
        if (item.Status == DownloadStatus.Completed)
            row.Icons.Children.Add(DownloadActionPanel.Icon("\uE768", _shell.T(L10nKey.PlayerWatch),
                () => _shell.RequestPlay(item.Channel, true), size: 44));

        if (item.Status is DownloadStatus.Downloading or DownloadStatus.Queued)
            row.Icons.Children.Add(DownloadActionPanel.Icon("\uE769", _shell.T(L10nKey.DownloadPause),
                () => downloads.Pause(item.Id), size: 44));

        if (item.Status is DownloadStatus.Paused or DownloadStatus.Failed or DownloadStatus.Cancelled)
            row.Icons.Children.Add(DownloadActionPanel.Icon("\uE768", _shell.T(L10nKey.DownloadResume),
                () => downloads.Resume(item.Id), size: 44));

        // Cancel is offered for every status except Completed, including Cancelled itself.
        if (item.Status != DownloadStatus.Completed)
            row.Icons.Children.Add(DownloadActionPanel.Icon("\uE711", _shell.T(L10nKey.DownloadCancel),
                () => downloads.Cancel(item.Id), size: 44));

        row.Icons.Children.Add(DownloadActionPanel.Icon("\uE74D", _shell.T(L10nKey.DownloadDelete),
            () => downloads.Delete(item.Id), size: 44));
    }

    private string StatusText(DownloadItem item)
    {
        var status = item.Status switch
        {
            DownloadStatus.Downloading => _shell.T(L10nKey.DownloadInProgress),
            DownloadStatus.Paused => _shell.T(L10nKey.DownloadPaused),
            DownloadStatus.Completed => _shell.T(L10nKey.DownloadCompleted),
            DownloadStatus.Failed => _shell.T(L10nKey.DownloadError),
            DownloadStatus.Cancelled => _shell.T(L10nKey.DownloadCancel),
            _ => _shell.T(L10nKey.DownloadQueued)
        };
        // The percentage is shown only when a total size is known. P0 multiplies Progress by 100,
        // so 0.5 appears as 50 percent.
        return item.TotalBytes > 0 ? $"{status} · {item.Progress:P0}" : status;
    }

    /// <summary>
    /// Holds the controls of one card plus the last status its icons were built for.
    /// </summary>
    private sealed class RowUi
    {
        public RowUi(SimpleProgressBar bar, TextBlock status, StackPanel icons)
        {
            Bar = bar;
            Status = status;
            Icons = icons;
            // Start value for the status comparison in BindIcons. The first build is still forced
            // by the empty icon panel.
            LastStatus = (DownloadStatus)(-1);
        }

        public SimpleProgressBar Bar { get; }
        public TextBlock Status { get; }
        public StackPanel Icons { get; }
        public DownloadStatus LastStatus { get; set; }
    }
}
