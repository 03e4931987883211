using System.Collections.Generic;
using System.Linq;

namespace BetterSummon.Features;

/// <summary>
/// Variantes offertes pour un bâton : celles que le bâton déclare, ou — s'il n'en déclare qu'une
/// — celles que cette créature sait prendre.
/// </summary>
public static class Variants
{
    /// <summary>
    /// Noms connus, avec l'item à afficher comme icône. L'icône ne dit rien sur le contenu réel
    /// (les boucliers sont aléatoires) : elle sert à reconnaître d'un coup d'œil.
    /// </summary>
    public static readonly Dictionary<string, (string Name, string? Icon)> Names = new()
    {
        ["Bjorn_spiritcaller"] = ("Ours", "TrophyBjorn"),
        ["Moose_spiritcaller"] = ("Élan", "TrophyMoose"),
        ["Wolf_spiritcaller"] = ("Loup", "TrophyWolf"),
        ["Boar_spiritcaller"] = ("Sanglier", "TrophyBoar"),
        ["skeleton_sword2"] = ("Épée", "SwordBronze"),
        ["skeleton_sword"] = ("Épée", "SwordBronze"),
        ["skeleton_bow2"] = ("Archer", "Bow"),
        ["skeleton_bow"] = ("Archer", "Bow"),
        ["ShieldWood"] = ("bouclier bois", "ShieldWood"),
        ["ShieldBronzeBuckler"] = ("bouclier bronze", "ShieldBronzeBuckler"),
        ["Unarmed"] = ("Poings", null),
        ["Log"] = ("Tronc", null)
    };

    public static List<Variant> For(StaffInfo staff)
    {
        var result = new List<Variant>();

        // Le bâton déclare ses variantes : on les prend telles quelles.
        if (staff.Variants.Count > 1)
        {
            foreach (var v in staff.Variants)
            {
                result.Add(new Variant
                {
                    Kind = VariantKind.Prefab,
                    Prefab = v.Prefab,
                    Label = Label(v.Prefab, v.CreatureName),
                    IconItem = Icon(v.Prefab)
                });
            }
            return result;
        }

        if (staff.Variants.Count == 0)
        {
            return result;
        }

        var only = staff.Variants[0];

        // Une seule créature, mais elle sait changer d'équipement (m_randomSets) : chaque set
        // devient une variante.
        if (only.RandomSets.Count > 0)
        {
            // Sets sharing a name merge into one variant holding all their indices.
            foreach (var group in only.RandomSets.Select((s, i) => (s, i)).GroupBy(x => x.s.Name))
            {
                result.Add(new Variant
                {
                    Kind = VariantKind.Set,
                    Prefab = only.Prefab,
                    Label = Label(group.Key, ""),
                    IconItem = Icon(group.Key),
                    SetIndices = group.Select(x => x.i).ToArray()
                });
            }
            return result;
        }

        // Sinon, le variant est décrit par tirages aléatoires tirés à la construction :
        // on distingue les associations arme+bouclier effectivement présentes.
        var weapons = only.RandomWeapons.Select((n, i) => (n, i)).Where(x => x.n != null)
                          .GroupBy(x => x.n!).ToList();
        // Null shield entries form their own group keyed by null, representing no shield.
        var shields = only.RandomShields.Select((n, i) => (n, i)).GroupBy(x => x.n).ToList();

        if (weapons.Count == 0)
        {
            // Pas d'arme aléatoire : une seule variante, la créature elle-même.
            result.Add(new Variant { Kind = VariantKind.Prefab, Prefab = only.Prefab,
                                     Label = Label(only.Prefab, only.CreatureName), IconItem = Icon(only.Prefab) });
            return result;
        }

        foreach (var w in weapons)
        {
            // Une arme à deux mains (arc) ne va qu'avec l'absence de bouclier ; on en juge par le
            // nom du prefab. Sans boucliers du tout, l'arme seule fait une variante.
            var twoHanded = w.Key!.ToLowerInvariant().Contains("bow");
            // A bow pairs only with the null shield group; with no shields at all, one null
            // pairing gives a weapon-only variant. If no null shield group exists, the bow gives
            // no variant.
            IGrouping<string, (string n, int i)>?[] pairings = shields.Count != 0
                ? shields.Where(s => !twoHanded || s.Key == null).ToArray()
                : new IGrouping<string, (string n, int i)>?[1];

            foreach (var s in pairings)
            {
                // The label is the weapon alone or weapon plus shield, each taken from Names when
                // present.
                var label = Label(w.Key!, "")
                          + (s?.Key != null ? " + " + Label(s.Key, "") : "");
                result.Add(new Variant
                {
                    Kind = VariantKind.Equipment,
                    Prefab = only.Prefab,
                    Label = label,
                    IconItem = s?.Key != null ? Icon(s.Key) : Icon(w.Key!),
                    WeaponIndices = w.Select(x => x.i).ToArray(),
                    ShieldIndices = s?.Select(x => x.i).ToArray() ?? System.Array.Empty<int>()
                });
            }
        }

        return result;
    }

    private static string Label(string key, string fallback)
        => Names.TryGetValue(key, out var n) ? n.Name : (fallback.Length > 0 ? fallback : key);

    private static string? Icon(string key)
        => Names.TryGetValue(key, out var n) ? n.Icon : null;
}
