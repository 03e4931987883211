using System;
using System.Collections.Generic;
using System.Linq;

namespace BetterSummon.Features;

/// <summary>
/// La variante choisie pour chaque bâton, conservée dans les données du personnage.
///
/// Une chaîne simple : « StaffA=2;StaffB=0 ». Le nom du prefab du bâton n'a ni = ni ;.
/// </summary>
public static class SelectionStore
{
    /// <summary>Clé des données du personnage où l'on range la sélection.</summary>
    public const string Key = "dalnoro.bettersummon.selection";

    /// <summary>
    /// Malformed entries, empty names and non-integer indices are skipped; a repeated name keeps
    /// its last value.
    /// </summary>
    public static Dictionary<string, int> Decode(string? text)
    {
        var map = new Dictionary<string, int>();
        if (string.IsNullOrEmpty(text))
        {
            return map;
        }

        foreach (var entry in text.Split(';'))
        {
            var parts = entry.Split('=');
            // A name containing = would split into more than two parts and be dropped.
            if (parts.Length == 2 && int.TryParse(parts[1], out var index) && parts[0].Length > 0)
            {
                map[parts[0]] = index;
            }
        }

        return map;
    }

    /// <summary>
    /// Keys are sorted ordinally so the same map always encodes to the same string.
    /// </summary>
    public static string Encode(IReadOnlyDictionary<string, int> selection)
        => string.Join(";", selection.OrderBy(kv => kv.Key, StringComparer.Ordinal)
                                     .Select(kv => $"{kv.Key}={kv.Value}"));

    /// <summary>
    /// Index choisi pour ce bâton. Si l'index est sorti de la liste (variantes retirées),
    /// on prend la première, sans rien modifier.
    /// </summary>
    public static int Current(IReadOnlyDictionary<string, int> selection, string staff, int count)
    {
        // An empty variant list reports index 0, which callers must not use to index the list.
        if (count <= 0)
        {
            return 0;
        }

        return selection.TryGetValue(staff, out var index) && index >= 0 && index < count ? index : 0;
    }

    /// <summary>Variante suivante : pas d'effet de bord, juste un calcul.</summary>
    public static int Next(IReadOnlyDictionary<string, int> selection, string staff, int count)
        => count <= 0 ? 0 : (Current(selection, staff, count) + 1) % count;
}
