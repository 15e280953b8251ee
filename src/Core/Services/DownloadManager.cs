/*
 * Downloads channel streams into files in one folder and tracks them as DownloadItems. Each run is
 * chained onto the item's previous Run task, so one item's runs happen in turn. Pause, Cancel and
 * Delete cancel the running token, and Cancel and Delete then delete the file. Status changes and
 * each written chunk raise Changed, possibly on a pool thread.
 */
using System.Net;

namespace GalriTo.Core.Services;

public sealed class DownloadManager
{
    private static readonly HttpClient Http = new();
    private readonly List<DownloadItem> _items = new();
    private readonly string _folder;

    public DownloadManager(string folder) => Directory.CreateDirectory(_folder = folder);

    public event Action? Changed;

    public IReadOnlyList<DownloadItem> Items => _items;

    public DownloadItem Enqueue(Channel channel)
    {
        var id = Guid.NewGuid().ToString("N");
        // The stream's extension tells a player the format.
        var item = new DownloadItem
        {
            Id = id,
            Channel = channel,
            FilePath = Path.Combine(_folder, id + Path.GetExtension(new Uri(channel.Url).AbsolutePath))
        };
        // Added before Start, so the item is findable when Start raises Changed.
        _items.Add(item);
        Start(item);
        return item;
    }

    public void Pause(string id) => Stop(Find(id), DownloadStatus.Paused);

    public void Resume(string id) => Start(Find(id));

    public void Cancel(string id) => Discard(Find(id));

    public void Delete(string id)
    {
        var item = Find(id);
        _items.Remove(item);
        Discard(item);
    }

    /// <summary>
    /// First throws for an unknown id, so every public method taking an id does too.
    /// </summary>
    private DownloadItem Find(string id) => _items.First(i => i.Id == id);

    private void Start(DownloadItem item)
    {
        // A new token for each run; the lambda keeps this one even after a later Start replaces
        // Cts.
        var cts = item.Cts = new();
        Set(item, DownloadStatus.Queued);
        var previous = item.Run;
        item.Run = Task.Run(async () =>
        {
            // Waits out the previous run and ignores its failure, so that run has closed the file
            // first.
            await previous.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            await Download(item, cts.Token);
        });
    }

    private void Stop(DownloadItem item, DownloadStatus status)
    {
        // Setting the status with no token always lands, and the run's later Set calls then see
        // their cancelled token.
        item.Cts.Cancel();
        Set(item, status);
    }

    private void Discard(DownloadItem item)
    {
        Stop(item, DownloadStatus.Cancelled);
        // Once the run that writes the file has ended.
        item.Run = item.Run.ContinueWith(_ => File.Delete(item.FilePath));
    }

    // A stopped run checks its token under the lock, so it can't undo the status that stopped it.
    private void Set(DownloadItem item, DownloadStatus status, CancellationToken run = default)
    {
        lock (item)
        {
            if (run.IsCancellationRequested) return;
            item.Status = status;
        }
        Changed?.Invoke();
    }

    private async Task Download(DownloadItem item, CancellationToken ct)
    {
        try
        {
            // Bytes already on disk, for example 50,000 after a pause, become the Range start
            // bytes=50000-.
            var done = File.Exists(item.FilePath) ? new FileInfo(item.FilePath).Length : 0;
            using var request = new HttpRequestMessage(HttpMethod.Get, item.Channel.Url);
            if (done > 0) request.Headers.Range = new(done, null);
            using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();
            // A server that ignores the range sends the whole body.
            if (response.StatusCode != HttpStatusCode.PartialContent) done = 0;
            item.BytesWritten = done;
            // The total is the kept bytes plus this body, for example 50,000 + 50,000 = 100,000;
            // with no length it stays 0.
            item.TotalBytes = response.Content.Headers.ContentLength is { } length ? done + length : 0;
            Set(item, DownloadStatus.Downloading, ct);
            // Append keeps earlier partial bytes, and Create truncates when starting over.
            await using (var file = new FileStream(item.FilePath, done > 0 ? FileMode.Append : FileMode.Create))
            {
                using var body = await response.Content.ReadAsStreamAsync(ct);
                var buffer = new byte[81920];
                for (int n; (n = await body.ReadAsync(buffer, ct)) > 0;)
                {
                    await file.WriteAsync(buffer.AsMemory(0, n), ct);
                    item.BytesWritten += n;
                    Changed?.Invoke();
                }
            }
            Set(item, DownloadStatus.Completed, ct);
        }
        catch (Exception)
        {
            // After Pause, Cancel or Delete the status they set stays.
            Set(item, DownloadStatus.Failed, ct);
        }
    }
}
