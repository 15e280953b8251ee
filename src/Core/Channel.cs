/*
 * A channel's display name and stream URL, both required and set once.
 */
namespace GalriTo.Core;

public sealed class Channel
{
    public required string Name { get; init; }
    public required string Url { get; init; }
}
