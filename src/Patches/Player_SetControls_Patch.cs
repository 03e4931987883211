/*
 * Turns the attack input of a summon staff into a gesture. The game's attack flags are cleared,
 * then set again only for a cast, a cast of the next variant, or nothing when the wheel opens.
 */
using BetterSummon.Features;
using BetterSummon.Game;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BetterSummon.Patches;

/// <summary>
/// Interprète l'attaque d'un bâton d'invocation : incantation, variante
/// suivante (<see cref="Config.ModConfig.NextVariantButton"/>) ou ouverture
/// du radial.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
internal static class Player_SetControls_Patch
{
    /// <summary>
    /// A single gesture state is shared. Only the local player reaches it, and it is reset when no
    /// staff is held or the radial is open.
    /// </summary>
    private static readonly ClickHold Gesture = new ClickHold();

    static void Prefix(Player __instance, ref bool attack, ref bool attackHold)
    {
        if (!Plugin.Cfg.Enabled.Value || __instance != Player.m_localPlayer) return;

        var staff = SummonSelection.CurrentStaff(__instance);
        if (staff == null)
        {
            Gesture.Reset();
            return;
        }

        // Une sélection au radial peut demander une incantation immédiate.
        if (CastRequest.Take())
        {
            // This check comes before the radial check; Take itself refuses while the radial is
            // open, so the cast happens just after it closes.
            attack = true;
            attackHold = false;
            return;
        }

        // Radial ouvert : on n'attaque pas et le geste repart de zéro.
        if (Hud.InRadial())
        {
            Gesture.Reset();
            attack = false;
            attackHold = false;
            return;
        }

        bool press = attackHold || attack;
        bool pick  = ZInput.GetButton(Plugin.Cfg.NextVariantButton.Value);
        var action = Gesture.Update(press, pick, Time.time, Plugin.Cfg.HoldSeconds.Value);

        // From here the game attacks only when the gesture says to.
        attack     = false;
        attackHold = false;

        switch (action)
        {
            case ClickHold.Action.Cast:
                attack = true;
                break;

            case ClickHold.Action.CastNext:
                SummonSelection.SelectNext(__instance, staff);
                // The label is read after SelectNext, so it names the variant that is about to be
                // cast.
                __instance.Message(MessageHud.MessageType.TopLeft,
                    SummonSelection.VariantsOf(staff)[SummonSelection.CurrentIndex(__instance, staff)].Label);
                attack = true;
                break;

            case ClickHold.Action.OpenWheel:
                SummonOpener.Open(__instance, staff);
                break;
        }
    }
}
