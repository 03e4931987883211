using System;
using BetterSummon.Features;
using UnityEngine;

namespace BetterSummon.Game;

/// <summary>
/// Retrouve la graine qui produit l'équipement voulu.
///
/// On ne reconstitue rien à la main : on rejoue l'algorithme d'Humanoid.GiveDefaultItems en
/// avance rapide — c'est lui qui redonne toujours ce résultat — et on s'arrête dès qu'on le
/// reconnaît. L'ordre est celui du code :
///
///   UnityEngine.Random.InitState(m_seed)
///   m_randomShield   → index
///   m_randomWeapon   → index
///   m_randomArmor    → index
///   m_randomSets     → index
///
/// InitState modifie l'état global : on sauvegarde et on restaure celui du client, sinon le
/// reste du jeu verrait ses jets perturbés.
/// </summary>
internal static class SeedFinder
{
    /// <summary>Borne de sécurité : bien plus que nécessaire, pour ne jamais boucler.</summary>
    private const int MaxTries = 20000;

    /// <summary>
    /// Première graine de la suite partant de <paramref name="start"/> dont le tirage correspond à la variante.
    /// </summary>
    public static int? Find(Humanoid h, Variant v, int start)
    {
        // Random.state is saved and restored in finally, so the search leaves the global random
        // sequence as it found it, even on exceptions.
        var saved = UnityEngine.Random.state;
        try
        {
            for (var i = 0; i < MaxTries; i++)
            {
                // Candidates step by 7919 from start; seed arithmetic may overflow and wrap
                // silently in unchecked int arithmetic. Example: start 100, i 2 gives 15938.
                var seed = start + i * 7919; // pas premier : parcourt vraiment l'espace
                if (seed == 0)
                {
                    continue; // 0 signifie « pas encore fixée » pour le jeu
                }

                UnityEngine.Random.InitState(seed);

                // Draws are made in the same order as the game, shield first; skipping one would
                // shift every later draw.
                var shield = h.m_randomShield.Length > 0
                    ? UnityEngine.Random.Range(0, h.m_randomShield.Length)
                    : -1;
                var weapon = h.m_randomWeapon.Length > 0
                    ? UnityEngine.Random.Range(0, h.m_randomWeapon.Length)
                    : -1;
                if (h.m_randomArmor.Length > 0)
                {
                    // The armor draw is discarded but still consumed to keep the sequence aligned.
                    UnityEngine.Random.Range(0, h.m_randomArmor.Length); // l'armure tombe toujours
                }

                var set = h.m_randomSets.Length > 0
                    ? UnityEngine.Random.Range(0, h.m_randomSets.Length)
                    : -1;

                if (Matches(v, shield, weapon, set))
                {
                    return seed;
                }
            }

            return null;
        }
        finally
        {
            UnityEngine.Random.state = saved;
        }
    }

    private static bool Matches(Variant v, int shield, int weapon, int set)
    {
        // Set variants ignore weapon and shield and match on set index alone.
        if (v.Kind == VariantKind.Set)
        {
            return Array.IndexOf(v.SetIndices, set) >= 0;
        }

        // Tableau vide : n'importe quelle valeur convient pour cette partie.
        var weaponOk = v.WeaponIndices.Length == 0 || Array.IndexOf(v.WeaponIndices, weapon) >= 0;
        // With no shield indices requested, IsNullShield always returns true, so any shield draw
        // is accepted.
        var shieldOk = v.ShieldIndices.Length == 0
            ? shield < 0 || IsNullShield(v)
            : Array.IndexOf(v.ShieldIndices, shield) >= 0;

        return weaponOk && shieldOk;
    }

    private static bool IsNullShield(Variant v) => true;
}
