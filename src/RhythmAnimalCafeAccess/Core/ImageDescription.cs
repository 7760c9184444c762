namespace RhythmAnimalCafeAccess.Core;

/// <summary>States and roles the game shows only as images; their words are in <see cref="Loc"/>.</summary>
public enum ImageDescription
{
    Checked,
    Unchecked,
    Close,
    CalibrationProgress,
    Locked,
    Placed,
    Unplaced,
    DialogueAvailable,
    Like,
    Unlike,
    Comments,
    TabPrevious,
    TabNext
}

/// <summary>The plugin's own messages; their words are in <see cref="Loc"/>.</summary>
public enum ModMessage
{
    CreditsReadingHint,
    CommentReadingHint,
    DiagnosticsEnabled,
    DiagnosticsDisabled
}
