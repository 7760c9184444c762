namespace RhythmAnimalCafeAccess.Core;

// The descriptions of the game's opening video are content this code does not have, like missing art:
// the catalog ships one placeholder cue at frame 0 that says only that the opening video is playing.

/// <summary>A description of the opening video, spoken once its frame is delivered; its text is in <see cref="Loc"/>.</summary>
public sealed class NarrationCue
{
    public NarrationCue(string id, long frame)
    {
        Id = id;
        Frame = frame;
    }

    public string Id { get; }
    public long Frame { get; }
}

public static class OpeningNarrationCatalog
{
    internal const string PlaceholderCueId = "OpeningVideoPlaying";

    /// <summary>The cues in frame order.</summary>
    public static IReadOnlyList<NarrationCue> Cues { get; } = new[] { new NarrationCue(PlaceholderCueId, 0) };
}

/// <summary>Walks the cues' frames as the video delivers its own frames, returning each cue once.</summary>
public sealed class NarrationFrameCursor
{
    private readonly long[] _frames;
    private int _next;

    public NarrationFrameCursor(long[] frames)
    {
        _frames = frames;
    }

    /// <summary>The index of the newest cue reached by <paramref name="frame"/> and not returned before, else -1;
    /// cues passed over in one step give only the newest.</summary>
    public int Advance(long frame)
    {
        var newest = -1;
        while (_next < _frames.Length && _frames[_next] <= frame) newest = _next++;
        return newest;
    }
}
