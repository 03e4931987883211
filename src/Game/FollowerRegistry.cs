/*
 * Groups tamed summons by the player name in their follow value, so each one gets a fixed slot in
 * a formation around that player. TryGetSlot calls Refresh, which rebuilds the per-player lists at
 * most once per second. Each list is sorted by id so slot numbers stay the same between rebuilds.
 * Heading keeps each player's last walking direction between calls.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;


namespace BetterSummon.Game;

/// <summary>
/// Range les invocations par joueur suivi, pour donner à chacune sa place
/// dans la formation.
/// </summary>
internal static class FollowerRegistry
{
    /// <summary>
    /// Seconds between two rebuilds; a summon that appears in between has no slot until the next
    /// rebuild.
    /// </summary>
    private const float RefreshInterval = 1f;

    /// <summary>
    /// Follow value (a player name) to the sorted ids of the summons that follow that player.
    /// </summary>
    private static readonly Dictionary<string, List<string>> _byPlayer = new Dictionary<string, List<string>>();
    private static readonly Dictionary<string, float> _maxRadius = new Dictionary<string, float>();
    private static readonly Dictionary<string, Vector3> _heading = new Dictionary<string, Vector3>();
    /// <summary>
    /// Starting at -1 means the first call to Refresh always rebuilds, because Time.time is never
    /// negative.
    /// </summary>
    private static float _lastRefresh = -1f;

    /// <summary>
    /// Une créature apprivoisée dont le prefab est une invocation de joueur.
    /// </summary>
    public static bool IsSummon(Character character, out Tameable tameable)
    {
        tameable = character.GetComponent<Tameable>();
        return tameable != null
            && character.IsTamed()
            && SummonScanner.PlayerSummonPrefabs.Contains(PrefabName(character));
    }

    public static string PrefabName(Character c)
    {
        string name = c.gameObject.name;
        // "(Clone)" has 7 characters, so "Foo(Clone)" becomes "Foo".
        return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - 7) : name;
    }

    public static bool TryGetSlot(Character character, Player player, out int index, out int count, out float maxRadius)
    {
        Refresh();

        index = -1;
        count = 0;
        // This 0.5 is only returned on the early false path. Whenever a list exists, Refresh has
        // also stored a radius for that player.
        maxRadius = 0.5f;

        string playerName = player.GetPlayerName();
        if (!_byPlayer.TryGetValue(playerName, out var list)) return false;

        // Returns -1, and so false, for a summon that is not yet in the list or no longer follows
        // anyone.
        index = list.IndexOf(Id(character));
        count = list.Count;
        _maxRadius.TryGetValue(playerName, out maxRadius);
        return index >= 0;
    }

    /// <summary>
    /// Direction de marche du joueur ; à l'arrêt, la dernière connue ou, à
    /// défaut, celle de son regard.
    /// </summary>
    public static Vector3 Heading(Player player)
    {
        string k = player.GetPlayerName();
        var v = player.GetVelocity();
        v.y = 0f;
        // A squared speed of 0.25 means 0.5 units per second; slower movement keeps the stored
        // direction.
        if (v.sqrMagnitude > 0.25f) _heading[k] = v.normalized;
        else if (!_heading.ContainsKey(k))
        {
            var f = player.transform.forward;
            f.y = 0f;
            _heading[k] = f.normalized;
        }
        return _heading[k];
    }

    private static void Refresh()
    {
        if (Time.time - _lastRefresh < RefreshInterval) return;
        _lastRefresh = Time.time;

        _byPlayer.Clear();
        _maxRadius.Clear();

        foreach (var c in Character.GetAllCharacters())
        {
            if (c == null || c.IsPlayer() || !IsSummon(c, out _)) continue;
            // Summons in guard mode have an empty follow value, because SummonBehaviour clears it.
            // They drop out of the formation here.
            string follow = c.m_nview?.GetZDO()?.GetString(ZDOVars.s_follow) ?? "";
            if (follow.Length == 0) continue;
            if (!_byPlayer.TryGetValue(follow, out var list)) _byPlayer[follow] = list = new List<string>();
            list.Add(Id(c));

            float r = c.GetRadius();
            if (!_maxRadius.TryGetValue(follow, out float max) || r > max) _maxRadius[follow] = r;
        }

        // Ordre stable d'une passe à l'autre : la place doit rester la même.
        foreach (var list in _byPlayer.Values) list.Sort(System.StringComparer.Ordinal);
    }

    /// <summary>
    /// Uses the ZDO id when there is one, otherwise the Unity instance id.
    /// </summary>
    private static string Id(Character c) =>
        c.m_nview && c.m_nview.GetZDO() != null ? c.m_nview.GetZDO().m_uid.ToString() : c.GetInstanceID().ToString();
}
