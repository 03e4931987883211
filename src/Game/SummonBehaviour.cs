using System.Collections.Generic;
using UnityEngine;

namespace BetterSummon.Game;

/// <summary>
/// Agressivité et ordre de tous les summon à portée, chacun selon le réglage
/// de son maître.
///
/// <b>Effets bornés, pas destructifs.</b> On garde une copie des rayons de
/// l'IA pour les restaurer dès que la posture change.
/// </summary>
internal static class SummonBehaviour
{
    /// <summary>
    /// Stable hashes give every client the same ZDO keys; string.GetHashCode may differ between
    /// runtimes.
    /// </summary>
    private static readonly int KeyPosture = StringExtensionMethods.GetStableHashCode("dalnoro.bs.posture");
    private static readonly int KeyMode    = StringExtensionMethods.GetStableHashCode("dalnoro.bs.mode");

    /// <summary>Nom du maître, figé à la première lecture.</summary>
    private static readonly int KeyOwner   = StringExtensionMethods.GetStableHashCode("dalnoro.bs.owner");

    private const string PlayerPostureKey = "dalnoro.bettersummon.posture";
    private const string PlayerModeKey    = "dalnoro.bettersummon.mode";

    private static readonly Dictionary<int, State> _states = new Dictionary<int, State>();
    
    private sealed class State
    {
        public float NextTick;
        public Features.Posture Applied;     // dernier état écrit côté instance
        /// <summary>
        /// -1 marks the natural ranges as not yet captured, because passive zeroes them.
        /// </summary>
        public float HearRange = -1f;        // capturé au premier passage
        public float ViewRange = -1f;
    }

    /// <summary>
    /// Le radial écrit sur le joueur, qui transmet à chaque golem déjà
    /// présent — et donne le réglage du prochain.
    /// </summary>
    public static Features.Posture PlayerPosture(Player p) => (Features.Posture)ReadInt(p, PlayerPostureKey);
    public static Features.FollowMode PlayerMode(Player p) => (Features.FollowMode)ReadInt(p, PlayerModeKey);

    public static void SetPosture(Player p, Features.Posture posture)
    {
        // Stored as text in the player's custom data; an absent or unparseable value reads as 0,
        // the enum's first member.
        p.m_customData[PlayerPostureKey] = ((int)posture).ToString();
        foreach (var s in Summons.Mine(p)) Write(s, KeyPosture, (int)posture);
    }

    public static void SetMode(Player p, Features.FollowMode mode)
    {
        p.m_customData[PlayerModeKey] = ((int)mode).ToString();
        foreach (var s in Summons.Mine(p)) Write(s, KeyMode, (int)mode);
    }

    private static int ReadInt(Player p, string key) =>
        p.m_customData.TryGetValue(key, out string v) && int.TryParse(v, out int n) ? n : 0;

    private static void Write(Tameable t, int key, int value)
    {
        var nv = t.m_nview;
        if (!nv || !nv.IsValid()) return;
        // Only the ZDO owner may write, so ownership is claimed first; the creature's AI owner may
        // change as a result.
        nv.ClaimOwnership();                 // seul propriétaire du ZDO écrit
        nv.GetZDO().Set(key, value);
    }

    public static string OwnerName(ZDO zdo)
    {
        string o = zdo.GetString(KeyOwner, "");
        // Falls back to the follow field for summons whose owner was never recorded.
        if (o.Length == 0) o = zdo.GetString(ZDOVars.s_follow);
        return o.Length > 0 ? o : null;
    }

    public static void Tick(MonsterAI ai, float dt)
    {        
        var character = ai.m_character;

        if (character == null || !FollowerRegistry.IsSummon(character, out _)) return;
        var nview = ai.m_nview;
        // Only the ZDO owner applies behaviour, so clients don't fight over the same creature.
        if (!nview || !nview.IsValid() || !nview.IsOwner()) return;

        int id = ai.GetInstanceID();
        if (!_states.TryGetValue(id, out var state)) _states[id] = state = new State();
        if (Time.time < state.NextTick) return;

        // Runs at most twice a second per creature; _states is keyed by instance id and entries
        // are never removed.
        state.NextTick = Time.time + 0.5f; // 2 Hz

        var zdo = nview.GetZDO();

        // Le maître est figé à la première lecture.
        string owner = Initialize(zdo);
        // A summon that has never followed anyone gets no behaviour, because it has no master to
        // read settings from.
        if (owner == null) return;

        ApplyPosture(ai, state, (Features.Posture)zdo.GetInt(KeyPosture));
        ApplyMode(ai, zdo, owner, (Features.FollowMode)zdo.GetInt(KeyMode));
    }

    private static string Initialize(ZDO zdo)
    {
        string o = zdo.GetString(KeyOwner, "");
        if (o.Length > 0) return o;

        string follow = zdo.GetString(ZDOVars.s_follow);
        if (follow.Length == 0) return null;

        // The owner is recorded once, so guard mode can later clear the follow field without
        // losing the master.
        zdo.Set(KeyOwner, follow);

        // Une invocation neuve prend les réglages de son maître s'il est le
        // joueur local.
        var p = Player.m_localPlayer;
        if (p != null && p.GetPlayerName() == follow)
        {
            zdo.Set(KeyPosture, (int)PlayerPosture(p));
            zdo.Set(KeyMode, (int)PlayerMode(p));
        }
        return follow;
    }

    private static void ApplyPosture(MonsterAI ai, State state, Features.Posture posture)
    {
        if (state.HearRange < 0f)
        {
            state.HearRange = ai.m_hearRange;
            state.ViewRange = ai.m_viewRange;
        }

        if (posture == Features.Posture.Passive)
        {
            ai.m_hearRange = 0f;
            ai.m_viewRange = 0f;
            // Une cible déjà prise est lâchée au passage en passif.
            if (state.Applied != Features.Posture.Passive) ai.m_targetCreature = null;
        }
        else 
        {
            // Restoring the captured values, not doubling them, means repeated toggles never grow
            // the ranges.
            ai.m_hearRange = state.HearRange; // les va-et-vient ne regrandissent pas
            ai.m_viewRange = state.ViewRange;
        }

        state.Applied = posture;
    }

    private static void ApplyMode(MonsterAI ai, ZDO zdo, string ownerName, Features.FollowMode mode)
    {
        var owner = FindPlayer(ownerName);        
        // The player must be loaded nearby; otherwise the mode is left as it is.
        if (owner == null) return;     // joueur hors de la zone : on n'improvise pas
        
        bool following = ai.GetFollowTarget() != null;
        if (mode == Features.FollowMode.Follow)
        {
            // Déjà en train de suivre : rien à faire.
            if (following) return;
            ai.ResetPatrolPoint();
            ai.SetFollowTarget(owner.gameObject);
            // Written back so the follow resumes after a reload.
            zdo.Set(ZDOVars.s_follow, ownerName);   // retrouvé au rechargement
            return;
        }

        // Garder : le suivi natif est coupé, le golem tient un point de patrouille.
        if (zdo.GetString(ZDOVars.s_follow).Length > 0)
            zdo.Set(ZDOVars.s_follow, "");
        // A patrol point is set only once, and not while returning to the master.
        if (!zdo.GetBool(ZDOVars.s_patrol) && !following)
            ai.SetPatrolPoint();

        // Selon la distance au maître : le rejoindre ou se réancrer.
        // <see cref="Features.GuardLogic.Decide"/>.
        var step = Features.GuardLogic.Decide(
            following,
            Vector3.Distance(ai.transform.position, owner.transform.position),
            Plugin.Cfg.GuardLeashDistance.Value,
            Plugin.Cfg.GuardStopMargin.Value);

        switch (step)
        {
            case Features.GuardStep.Resume:
                ai.ResetPatrolPoint();
                ai.SetFollowTarget(owner.gameObject);
                break;
            case Features.GuardStep.Reanchor:
                ai.SetFollowTarget(null);
                ai.SetPatrolPoint();
                break;
        }
    }

    private static Player FindPlayer(string name)
    {
        foreach (var p in Player.GetAllPlayers())
            if (p.GetPlayerName() == name) return p;
        return null;
    }
}
