using System;
using GameLobbyV2;

namespace RhythmAnimalCafeAccess.Core;

/// <summary>Names the input prompts that the game shows only as images.</summary>
public static class PromptText
{
    /// <summary>The key or button the prompt's icon shows, named from its sprite.</summary>
    public static string ReadIcon(InputPromptIcon prompt, string? role)
    {
        var sprite = prompt.iconImage == null ? null : prompt.iconImage.sprite;
        if (sprite == null)
        {
            UiText.Missing(prompt, "iconImage.sprite" + (role is null ? string.Empty : " role=" + role));
            return string.Empty;
        }
        return sprite.name.Replace('_', ' ');
    }

    /// <summary>The plugin's own name for an image-only prompt of that role.</summary>
    public static string ReadName(InputPromptIcon prompt, string role)
    {
        if (Enum.TryParse(role, out ImageDescription image)) return Loc.Get(image);
        UiText.Missing(prompt, "Prompt role " + role);
        return string.Empty;
    }
}
