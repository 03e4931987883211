using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BetterSummon;

internal static class PatchTargets
{
    /// <summary>
    /// One entry per Harmony patch class; Plugin compares the count of patched methods against this
    /// length, so adding a patch without listing it here skews the check.
    /// </summary>
    public static readonly (string Type, string Method)[] All =
    {
        // Catalogage des invocations.
        ("ZNetScene",  "Awake"),
        ("ObjectDB",   "CopyOtherDB"),
        ("ObjectDB",   "Awake"),

        // Formation autour du joueur.
        ("BaseAI",     "Follow"),

        // Variantes pour un joueur : geste du staff, sélection de la variante
        // à l'incantation.
        ("Player",        "SetControls"),
        ("SpawnAbility",  "Setup"),
        ("Humanoid",      "Awake"),

        // Comportement : un summon obéit au joueur.
        ("MonsterAI",  "UpdateAI"),
    };

    public static IEnumerable<string> Missing(IEnumerable<MethodBase> patched)
    {
        // Types without a declaring type map to an empty name and so never match an entry.
        var found = patched.Select(m => (m.DeclaringType?.Name ?? "", m.Name)).ToHashSet();
        return All.Where(t => !found.Contains(t)).Select(t => t.Type + "." + t.Method);
    }
}
