// Stand-in for Unity's Canvas, CanvasGroup and Sprite: plain holders of the values the plugin reads.
namespace UnityEngine;

public class Canvas : Behaviour { }

public class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1;
    public bool interactable { get; set; } = true;
    public bool ignoreParentGroups { get; set; }
}

public class Sprite : Object
{
    public Sprite(string name) { this.name = name; }
}
