using System;
using System.Collections.Generic;
using System.Linq;
using BetterSummon.Features;
using UnityEngine;

namespace BetterSummon.Game;

/// <summary>
/// Tient le choix de variante côté jeu : le conserve par bâton dans le personnage, et le fait
/// vivre sur le compagnon qui va naître.
/// </summary>
internal static class SummonSelection
{
    /// <summary>
    /// Stays null until a scan result is assigned; until then CurrentStaff returns null.
    /// </summary>
    public static SummonCatalog? Catalog;

    /// <summary>Variantes calculées, par prefab de bâton.</summary>
    private static readonly Dictionary<string, List<Variant>> _variants = new();

    /// <summary>Variante en attente pour le compagnon qui va naître.</summary>
    private static Variant? _pending;
    /// <summary>
    /// Number of companions still to receive the pending variant from the current cast.
    /// </summary>
    private static int _pendingLeft;
    /// <summary>
    /// Time.time after which the pending variant is dropped.
    /// </summary>
    private static float _pendingUntil;

    public static StaffInfo? CurrentStaff(Player player)
    {
        var weapon = player.GetCurrentWeapon();
        if (weapon == null || Catalog == null)
        {
            return null;
        }

        // A weapon without a drop prefab compares as an empty name; only staffs that spawn
        // followers are matched.
        var prefab = weapon.m_dropPrefab ? weapon.m_dropPrefab!.name : "";
        return Catalog.Staffs.FirstOrDefault(s => s.CommandOnSpawn && s.StaffPrefab == prefab);
    }

    public static List<Variant> VariantsOf(StaffInfo staff)
    {
        // Variants are computed once per staff prefab and cached for the session.
        if (!_variants.TryGetValue(staff.StaffPrefab, out var list))
        {
            _variants[staff.StaffPrefab] = list = Variants.For(staff);
        }

        return list;
    }

    /// <summary>
    /// The stored index is clamped to the current variant count, so a stale index reads as 0.
    /// </summary>
    public static int CurrentIndex(Player player, StaffInfo staff)
        => SelectionStore.Current(Load(player), staff.StaffPrefab, VariantsOf(staff).Count);

    public static void Select(Player player, StaffInfo staff, int index)
    {
        var map = Load(player);
        map[staff.StaffPrefab] = index;
        // The whole map is re-encoded on every choice, keeping other staffs' selections intact.
        player.m_customData[SelectionStore.Key] = SelectionStore.Encode(map);
    }

    public static void SelectNext(Player player, StaffInfo staff)
        => Select(player, staff,
                  SelectionStore.Next(Load(player), staff.StaffPrefab, VariantsOf(staff).Count));

    private static Dictionary<string, int> Load(Player player)
        => SelectionStore.Decode(
            player.m_customData.TryGetValue(SelectionStore.Key, out var text) ? text : null);

    // ── application ──────────────────────────────────────────────

    /// <summary>
    /// Au lancer d'un éclair : met la variante choisie dans l'ordre de naissance.
    /// </summary>
    public static void OnCast(SpawnAbility ability, Player player, StaffInfo staff)
    {
        var variants = VariantsOf(staff);
        if (variants.Count == 0)
        {
            return;
        }

        var variant = variants[CurrentIndex(player, staff)];

        // Prefab variants replace the ability's spawn list, which then keeps that single prefab
        // for later casts until replaced again.
        if (variant.Kind == VariantKind.Prefab)
        {
            // Voie la plus sûre : le jeu instancie le bon prefab tout seul, sans rien intercepter.
            var prefab = ZNetScene.instance.GetPrefab(variant.Prefab);
            if (prefab != null)
            {
                ability.m_spawnPrefab = new[] { prefab };
            }
            return;
        }

        _pending = variant;
        // At least one companion is expected even when m_maxToSpawn is zero or negative.
        _pendingLeft = Mathf.Max(1, ability.m_maxToSpawn);
        // The pending variant expires ten seconds after the cast.
        _pendingUntil = Time.time + 10f; // un dernier éclair peut tarder

        if (Plugin.Cfg.Debug.Value)
        {
            Plugin.Log.LogDebug($"variante en attente : {variant.Label} pour {variant.Prefab}");
        }
    }

    /// <summary>
    /// Appelé à la fin de l'éveil de chaque humanoïde : si c'est un compagnon attendu, on
    /// cherche la graine qui produit la variante et on la lui applique.
    /// </summary>
    public static void OnHumanoidAwake(Humanoid humanoid)
    {
        // An expired pending variant is cleared here, so a late humanoid never picks up a stale
        // choice.
        if (_pending == null || Time.time > _pendingUntil)
        {
            _pending = null;
            return;
        }

        // Sur le client propriétaire : c'est lui qui crée l'objet réseau, donc lui seul connaît
        // la graine réelle et peut la modifier. Recommencer la sélection sur un client distant
        // ne changerait rien.
        if (!humanoid.m_nview || !humanoid.m_nview.IsValid() || !humanoid.m_nview.IsOwner())
        {
            return;
        }

        // Other humanoids waking in the window are ignored and do not use up the count.
        if (FollowerRegistry.PrefabName(humanoid) != _pending.Prefab)
        {
            return; // pas le type attendu : on ne touche à rien
        }

        // The search starts from the creature's own seed, so the result depends on the seed it
        // woke with.
        var seed = SeedFinder.Find(humanoid, _pending, humanoid.m_seed);
        if (seed != null)
        {
            humanoid.m_seed = seed.Value;
            // The seed is written both locally and to the ZDO so other clients rebuild the same
            // equipment.
            humanoid.m_nview.GetZDO().Set(ZDOVars.s_seed, seed.Value);

            if (Plugin.Cfg.Debug.Value)
            {
                Plugin.Log.LogDebug($"graine {seed.Value} → {_pending.Label}");
            }
        }
        else
        {
            Plugin.Log.LogWarning($"aucune graine trouvée pour la variante {_pending.Label}");
        }

        // The count goes down even when no seed was found, so a failed search still uses up one
        // expected companion.
        if (--_pendingLeft <= 0)
        {
            _pending = null;
        }
    }
}
