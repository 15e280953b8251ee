/*
 * Keys for UI text; each value's position indexes ShellViewModel's Texts table, so the order must
 * match.
 */
namespace GalriTo.Core;

public enum L10nKey
{
    NavDownloads,
    DownloadsEmpty,
    PlayerWatch,
    DownloadPause,
    DownloadResume,
    DownloadCancel,
    DownloadDelete,
    DownloadInProgress,
    DownloadPaused,
    DownloadCompleted,
    DownloadError,
    DownloadQueued
}
