/*
 * Holds services shared with the view models; Downloads may be absent.
 */
using GalriTo.Core.Services;

namespace GalriTo.Core;

public sealed class Session
{
    public DownloadManager? Downloads { get; init; }
}
