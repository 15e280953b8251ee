/*
 * Starts the app in dark theme. At launch it loads the control styles and four app brushes, builds
 * one DownloadManager under local app data, queues each command-line URL and opens the downloads
 * page. Playback goes through the shell view model, whose PlayRequested event opens a separate
 * player window for each request. Every XAML type lookup is passed to the controls' metadata
 * provider.
 */
using GalriTo.Core.Services;
using GalriTo.ViewModels;
using GalriTo.Views.Downloads;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.XamlTypeInfo;
using Windows.Media.Core;
using Windows.UI;

namespace GalriTo;

public sealed class App : Application, IXamlMetadataProvider
{
    // With no App.xaml nothing generates this, and XamlControlsResources needs it.
    private readonly XamlControlsXamlMetaDataProvider _controls = new();

    [STAThread]
    public static void Main()
    {
        // Done before Start, which creates the first WinRT objects.
        WinRT.ComWrappersSupport.InitializeComWrappers();
        Start(_ => new App { RequestedTheme = ApplicationTheme.Dark });
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        Resources.MergedDictionaries.Add(new XamlControlsResources());
        // Each tuple is a resource key followed by red, green and blue bytes, made fully opaque.
        foreach (var (key, r, g, b) in new (string, byte, byte, byte)[]
            { ("BrushBackground", 16, 18, 24), ("BrushCard", 30, 34, 44), ("BrushBorder", 58, 64, 80), ("BrushGold", 212, 175, 55) })
            Resources[key] = new SolidColorBrush(Color.FromArgb(255, r, g, b));

        var downloads = new DownloadManager(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalriTo", "Downloads"));
        // Nothing in this project starts downloads, so the command line does.
        foreach (var url in Environment.GetCommandLineArgs().Skip(1))
            downloads.Enqueue(new() { Name = Path.GetFileName(new Uri(url).AbsolutePath), Url = url });
        var shell = new ShellViewModel(new() { Downloads = downloads });
        shell.PlayRequested += (channel, offline) =>
        {
            // Offline plays the first download whose Channel is this same object. Channel has no
            // equality override, so a copy with equal fields won't match.
            var player = new MediaPlayerElement
            {
                AreTransportControlsEnabled = true,
                AutoPlay = true,
                Source = MediaSource.CreateFromUri(new(offline ? downloads.Items.First(i => i.Channel == channel).FilePath : channel.Url))
            };
            var window = new Window { Title = channel.Name, Content = player };
            // Closing the window alone leaves the sound playing.
            window.Closed += (_, _) => player.MediaPlayer?.Pause();
            window.Activate();
        };
        new Window { Content = new DownloadsPage(shell) }.Activate();
    }

    public IXamlType GetXamlType(Type type) => _controls.GetXamlType(type);

    public IXamlType GetXamlType(string fullName) => _controls.GetXamlType(fullName);

    public XmlnsDefinition[] GetXmlnsDefinitions() => _controls.GetXmlnsDefinitions();
}
