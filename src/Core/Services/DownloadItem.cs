namespace GalriTo.Core.Services;

public sealed class DownloadItem
{
    public required string Id { get; init; }
    public required Channel Channel { get; init; }
    public required string FilePath { get; init; }
    public DownloadStatus Status { get; internal set; }
    public long TotalBytes { get; internal set; }
    internal long BytesWritten { get; set; }
    // Full once finished, even with no size known.
    public double Progress => Status == DownloadStatus.Completed ? 1 : TotalBytes > 0 ? (double)BytesWritten / TotalBytes : 0;
    internal CancellationTokenSource Cts { get; set; } = new();
    // The next run, or the file's removal, waits for this one.
    internal Task Run { get; set; } = Task.CompletedTask;
}
