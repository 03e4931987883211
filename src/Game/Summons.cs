/*
 * Lists a player's summons: a tamed summon counts when the owner name read from its ZDO equals the
 * player's name. DismissAll unsummons that list and returns how many it found.
 */
using System.Collections.Generic;

namespace BetterSummon.Game;

/// <summary>Quels summon appartiennent à ce joueur.</summary>
internal static class Summons
{
    public static List<Tameable> Mine(Player player)
    {
        var list = new List<Tameable>();
        string me = player.GetPlayerName();
        foreach (var c in Character.GetAllCharacters())
        {
            if (c == null || c.IsPlayer() || !FollowerRegistry.IsSummon(c, out var t)) continue;
            var zdo = c.m_nview ? c.m_nview.GetZDO() : null;
            // Summons without a ZDO are skipped. Players sharing a name would share summons.
            if (zdo != null && SummonBehaviour.OwnerName(zdo) == me) list.Add(t);
        }
        return list;
    }

    public static int DismissAll(Player player)
    {
        var mine = Mine(player);
        foreach (var t in mine) t.UnSummon();
        return mine.Count;
    }
}
