// Stand-in for the game's code: the definition of one item type, as read from the stand-in
// install's Bundles file. The game's art is missing, so the icon is a blank placeholder.

using UnityEngine;

/// <summary>
/// One item type: its shortname, English display name, stack size, whether it has condition, and
/// its icon.
/// </summary>
public class ItemDefinition
{
    /// <summary>
    /// A display name; only the English text exists here.
    /// </summary>
    public class Phrase
    {
        public string english = string.Empty;
    }

    /// <summary>
    /// Whether items of this type wear down.
    /// </summary>
    public class Condition
    {
        public bool enabled;
    }

    public string shortname = string.Empty;
    public Phrase displayName = new Phrase();
    public int stackable = 1;
    public Condition condition = new Condition();

    /// <summary>
    /// A blank 64x64 texture named after the shortname, made by ItemManager.Initialize.
    /// </summary>
    public Texture2D iconSprite;
}
