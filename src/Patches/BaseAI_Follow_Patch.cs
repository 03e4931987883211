using System.Collections.Generic;
using BetterSummon.Features;
using BetterSummon.Game;
using HarmonyLib;
using UnityEngine;

namespace BetterSummon.Patches;

/// <summary>
/// <c>BaseAI.Follow</c> est appelée à chaque frame pour un golem qui suit son
/// maître : c'est là que se joue la formation.
/// </summary>
[HarmonyPatch(typeof(BaseAI), nameof(BaseAI.Follow))]
internal static class BaseAI_Follow_Patch
{
    private const float RunDistance = 10f;          // en deçà on ne sprinte plus

    /// <summary>
    /// Instances posées sur leur case. On y reste jusqu'à un vrai départ
    /// (trois fois le rayon) : sinon le petit déplacement du joueur relance une
    /// commande à chaque frame et le golem ne s'immobilise pas.
    /// </summary>
    private static readonly HashSet<int> _settled = new HashSet<int>();
    private const float LeaveFactor = 3f;

    private static bool Prefix(BaseAI __instance, GameObject go, float dt)
    {
        var c = Plugin.Cfg;
        if (!c.Enabled.Value || !c.Formation.Value) return true;

        // Seul un joueur suivi est concerné.
        var owner = go ? go.GetComponent<Player>() : null;
        var character = __instance.m_character;
        if (owner == null) return true;

        if (!FollowerRegistry.IsSummon(character, out _)) return true;
        if (!FollowerRegistry.TryGetSlot(character, owner, out int index, out int count, out float maxRadius)) return true;

        // Spacing never drops below one diameter plus a unit, so large creatures don't overlap: a
        // radius of 1.5 forces at least 4.
        float spacing    = System.Math.Max(c.FormationSpacing.Value, 2f * maxRadius + 1f);
        float inner      = c.FormationRadius.Value + maxRadius;
        // The arrival tolerance is at least one unit even for small creatures.
        float creatureR  = System.Math.Max(1f, character.GetRadius());
        var heading      = FollowerRegistry.Heading(owner);

        var p    = go.transform.position;      // le joueur
        var (x, z) = Formation.WorldSlot(p.x, p.z, heading.x, heading.z, index, count, inner, spacing);
        var target = new Vector3(x, p.y, z);

        var pos      = __instance.transform.position;
        float seek   = Utils.DistanceXZ(target, pos);
        int id       = __instance.GetInstanceID();
        bool settled = _settled.Contains(id);

        // Posé sur sa case on tolère un peu plus d'erreur.
        if (seek < creatureR || (settled && seek < creatureR * LeaveFactor))
        {
            _settled.Add(id);
            __instance.StopMoving();
            return false;
        }
        _settled.Remove(id);

        // With no path to the slot, the native follow takes over instead of leaving the creature
        // stuck.
        if (!__instance.HavePath(target)) return true;
        __instance.MoveTo(dt, target, 0f,
            Vector3.Distance(p, pos) > RunDistance);
        return false;
    }
}
