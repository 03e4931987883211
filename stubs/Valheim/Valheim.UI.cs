// Stand-in for the game's radial menu (not served): a config fills the radial with elements,
// an element acts when picked, and the radial closes after one whose CloseOnInteract says so.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valheim.UI;

public interface IRadialConfig
{
    string LocalizedName { get; }

    void InitRadialConfig(RadialBase radial);
}

/// <summary>A config that only opens another one; the radial's title is the latter's.</summary>
public class OpenRadialConfig : ScriptableObject
{
    public string LocalizedName => name;
}

public class RadialMenuElement : MonoBehaviour
{
    public string Name { get; set; } = "";
    public Func<bool> Interact;
    public Func<bool> CloseOnInteract;
    public Image m_icon;
}

public class RadialData : ScriptableObject
{
    public static RadialData SO { get; set; }

    /// <summary>The template of an element, which configs clone.</summary>
    public RadialMenuElement EmoteElement;
}

public class RadialBase : MonoBehaviour
{
    private const float InteractionDelay = 0.2f;

    /// <summary>The game may lock the radial; Open does nothing then.</summary>
    public bool CanOpen;
    public bool ShouldAnimateIn;
    public Action<float> OnInteractionDelay;
    public readonly List<RadialMenuElement> Elements = new();

    public bool Active { get; private set; }

    public string Title { get; private set; } = "";

    public void Open(IRadialConfig config)
    {
        if (!CanOpen) return;
        Title = config.LocalizedName;
        config.InitRadialConfig(this);
        Active = true;
    }

    public void ConstructRadial(IEnumerable<RadialMenuElement> elements)
    {
        Elements.Clear();
        Elements.AddRange(elements);
    }

    /// <summary>The player picks an element of the open radial.</summary>
    public void Interact(int index)
    {
        var element = Elements[index];
        element.Interact?.Invoke();
        OnInteractionDelay?.Invoke(InteractionDelay);
        if (element.CloseOnInteract?.Invoke() == true) Active = false;
    }
}
