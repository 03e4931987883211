/*
 * Opens the game's native radial menu for the staff being held. Open wraps a SummonGroupConfig,
 * which carries the player and the staff, inside a SummonOpener and hands it to the HUD radial.
 * The radial then calls InitRadialConfig, which opens the group. The group builds one entry per
 * variant, then a posture toggle, a follow/guard toggle and a dismiss entry. Each entry acts
 * through SummonSelection, SummonBehaviour or Summons, and then closes the radial.
 */
using System.Collections.Generic;
using BetterSummon.Features;
using UnityEngine;
using Valheim.UI;
using Object = UnityEngine.Object;

namespace BetterSummon.Game;

/// <summary>
/// Étend <c>OpenRadialConfig</c> afin d'accrocher le menu radial natif.
/// Le titre du radial vient de <see cref="SummonGroupConfig"/> : le nom du
/// staff, rien de plus.
/// </summary>
internal sealed class SummonOpener : OpenRadialConfig, IRadialConfig
{
    /// <summary>
    /// Set by Open before the radial calls InitRadialConfig. If it is null, the radial is set up
    /// but nothing is opened.
    /// </summary>
    public SummonGroupConfig Group;

    void IRadialConfig.InitRadialConfig(RadialBase radial)
    {
        // Passes the radial's input delay on to the player controller, so the click that closes
        // the wheel is not also taken as input.
        radial.OnInteractionDelay = delay => PlayerController.SetTakeInputDelay(delay);
        radial.ShouldAnimateIn    = true;
        if (Group != null) radial.Open(Group);
    }

    public static void Open(Player player, StaffInfo staff)
    {
        var hud = Hud.instance;
        // Does nothing without a HUD or a radial, or when a radial is already open, so the wheel
        // is never opened twice.
        if (hud == null || hud.m_radialMenu == null || Hud.InRadial()) return;

        // New ScriptableObjects are created on every opening, so each menu holds the player and
        // staff of that moment.
        var group = ScriptableObject.CreateInstance<SummonGroupConfig>();
        group.Player = player;
        group.Staff  = staff;

        var cfg = ScriptableObject.CreateInstance<SummonOpener>();
        cfg.Group = group;

        // Le menu natif peut être verrouillé : on l'autorise avant d'ouvrir.
        hud.m_radialMenu.CanOpen = true;
        hud.m_radialMenu.Open(cfg);
    }
}

/// <summary>Contenu du radial : variantes, posture, ordre et renvoi.</summary>
internal sealed class SummonGroupConfig : ScriptableObject, IRadialConfig
{
    public Player Player;
    public StaffInfo Staff;

    /// <summary>
    /// Title falls back to a fixed label when there is no staff.
    /// </summary>
    public string LocalizedName => Staff?.StaffName ?? "Invocations";
    public Sprite Sprite        => Staff != null ? Icons.Item(Staff.StaffPrefab) : null;

    public void InitRadialConfig(RadialBase radial)
    {
        var elements = new List<RadialMenuElement>();
        // Without a player or a staff the radial is still built, with no entries.
        if (Player == null || Staff == null) { radial.ConstructRadial(elements); return; }

        var variants = SummonSelection.VariantsOf(Staff);
        int current = SummonSelection.CurrentIndex(Player, Staff);

        for (int n = 0; n < variants.Count; n++)
        {
            // This copy is needed. The lambda would otherwise capture the shared loop variable and
            // every entry would select index variants.Count.
            int index = n;
            var v = variants[n];
            // The current variant gets a check mark. A variant with no icon uses the staff's icon.
            elements.Add(Element(v.Label + (n == current ? "  ✓" : ""),
                                 Icons.Item(v.IconItem) ?? Sprite,
                                 () =>
                                 {
                                     SummonSelection.Select(Player, Staff, index);
                                     // When CastOnSelect is on, this arms a request that the
                                     // SetControls patch takes within two seconds, once the radial
                                     // has closed.
                                     if (Plugin.Cfg.CastOnSelect.Value) CastRequest.Arm();
                                     return true;
                                 }));
        }

        // Posture is read when the menu is built. The toggle works from that value, not from one
        // read at click time.
        var posture = SummonBehaviour.PlayerPosture(Player);
        elements.Add(Element("Posture : " + Features.GuardLogic.Label(posture),
                             Icons.Item(posture == Features.Posture.Aggressive ? "SwordIron" : "Raspberry"),
                             () =>
                             {
                                 var next = Features.GuardLogic.Toggle(posture);
                                 SummonBehaviour.SetPosture(Player, next);
                                 Player.Message(MessageHud.MessageType.TopLeft,
                                                "Invocations : posture " + Features.GuardLogic.Label(next).ToLowerInvariant());
                                 return true;
                             }));

        var mode = SummonBehaviour.PlayerMode(Player);
        elements.Add(Element("Ordre : " + Features.GuardLogic.Label(mode),
                             Icons.Item(mode == Features.FollowMode.Follow ? "CapeDeerHide" : "Hoe"),
                             () =>
                             {
                                 var next = Features.GuardLogic.Toggle(mode);
                                 SummonBehaviour.SetMode(Player, next);
                                 Player.Message(MessageHud.MessageType.TopLeft,
                                                "Invocations : " + Features.GuardLogic.Label(next).ToLowerInvariant());
                                 return true;
                             }));

        // This count is taken when the menu is built; the dismiss action counts again when
        // clicked.
        int count = Summons.Mine(Player).Count;
        elements.Add(Element(count > 0 ? $"Renvoyer ({count})" : "Renvoyer",
                             Icons.Item("TrophySkeleton"),
                             () =>
                             {
                                 int n = Summons.DismissAll(Player);
                                 Player.Message(MessageHud.MessageType.Center,
                                                n > 0 ? $"{n} invocation(s) renvoyée(s)" : "Aucune invocation");
                                 return true;
                             }));

        radial.ConstructRadial(elements);
    }

    /// <summary>
    /// Un élément cloné du modèle d'émote, avec son nom, son icône et son action.
    /// </summary>
    private static RadialMenuElement Element(string name, Sprite icon, System.Func<bool> interact)
    {
        // Each entry is a new copy of the emote element template, so the template itself is never
        // changed.
        var e = Object.Instantiate(RadialData.SO.EmoteElement);
        e.Name           = name;
        e.Interact       = interact;
        e.CloseOnInteract = () => true;
        // The icon object is hidden when there is no sprite.
        e.m_icon.gameObject.SetActive(icon != null);
        e.m_icon.sprite   = icon;
        return e;
    }
}
