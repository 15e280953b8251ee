/*
 * States a DownloadItem moves through; Queued is set whenever a run starts.
 */
namespace GalriTo.Core.Services;

public enum DownloadStatus
{
    Queued,
    Downloading,
    Paused,
    Completed,
    Failed,
    Cancelled
}
