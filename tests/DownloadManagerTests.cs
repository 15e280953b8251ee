/*
 * Checks DownloadManager against a local HttpListener that serves a fixed 100,000-byte body at
 * /video.mp4. It answers 206 to a Range start and 404 to other paths. Each test instance gets its
 * own listener on a free loopback port and a temporary folder, both removed in Dispose. Downloads
 * run on background tasks, so tests poll item state with Until.
 */
using System.Net;
using System.Net.Sockets;
using GalriTo.Core.Services;
using Xunit;

namespace GalriTo.Tests;

public sealed class DownloadManagerTests : IDisposable
{
    /// <summary>
    /// Byte i holds i mod 256, so any misplaced or repeated chunk changes the file's contents.
    /// </summary>
    private static readonly byte[] Body = Enumerable.Range(0, 100_000).Select(i => (byte)i).ToArray();
    private readonly HttpListener _http = new();
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private string? _range;
    private readonly DownloadManager _downloads;
    private readonly string _url;
    // When set, the next response sends half the body and then stays open.
    private bool _stall;

    public DownloadManagerTests()
    {
        // Port 0 lets the system choose a free port; the probe is stopped so HttpListener can take
        // it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _http.Prefixes.Add(_url);
        _http.Start();
        _ = Serve();
        _downloads = new(_folder);
    }

    public void Dispose()
    {
        _http.Close();
        Directory.Delete(_folder, true);
    }

    [Fact]
    public async Task EnqueueDownloadsTheWholeFileAndDeleteRemovesIt()
    {
        var item = Enqueue("video.mp4");
        await Until(() => item.Status == DownloadStatus.Completed);
        Assert.Equal(Body, File.ReadAllBytes(item.FilePath));
        Assert.Equal(1, item.Progress);

        _downloads.Delete(item.Id);
        Assert.Empty(_downloads.Items);
        await Until(() => !File.Exists(item.FilePath));
    }

    [Fact]
    public async Task ResumeAsksForTheRestAfterPause()
    {
        var item = await EnqueueHalf();
        _downloads.Pause(item.Id);
        _downloads.Resume(item.Id);
        await Until(() => item.Status == DownloadStatus.Completed);
        // Half the body was kept, so the resumed run asks from byte 50,000.
        Assert.Equal("bytes=50000-", _range);
        Assert.Equal(Body, File.ReadAllBytes(item.FilePath));
    }

    [Fact]
    public async Task CancelDropsThePartialFile()
    {
        var item = await EnqueueHalf();
        _downloads.Cancel(item.Id);
        await Until(() => !File.Exists(item.FilePath));
        Assert.Equal(DownloadStatus.Cancelled, item.Status);
    }

    [Fact]
    public async Task HttpErrorEndsFailed()
    {
        var item = Enqueue("missing.mp4");
        await Until(() => item.Status == DownloadStatus.Failed);
    }

    private DownloadItem Enqueue(string file) => _downloads.Enqueue(new() { Name = file, Url = _url + file });

    private async Task<DownloadItem> EnqueueHalf()
    {
        _stall = true;
        var item = Enqueue("video.mp4");
        // Exactly 0.5 means the stalled first response delivered 50,000 of 100,000 bytes.
        await Until(() => item.Progress == 0.5);
        return item;
    }

    private static async Task Until(Func<bool> done)
    {
        // Polls every 20 ms and fails after 500 tries, about ten seconds.
        for (var i = 0; !done(); i++)
        {
            Assert.True(i < 500);
            await Task.Delay(20);
        }
    }

    private async Task Serve()
    {
        while (true)
        {
            var context = await _http.GetContextAsync();
            var response = context.Response;
            _range = context.Request.Headers["Range"];
            // Slicing 6..^1 strips "bytes=" and the trailing dash, so bytes=50000- gives 50000.
            var from = _range is null ? 0 : int.Parse(_range[6..^1]);
            response.StatusCode = context.Request.Url!.AbsolutePath != "/video.mp4" ? 404 : from > 0 ? 206 : 200;
            // The length stays the full remainder even when stalling, so the client keeps waiting
            // for bytes that never arrive.
            response.ContentLength64 = Body.Length - from;
            await response.OutputStream.WriteAsync(Body.AsMemory(from, _stall ? 50_000 : Body.Length - from));
            if (!_stall) response.Close();
            // Only the first response after EnqueueHalf stalls; the resumed request gets the rest.
            _stall = false;
        }
    }
}
