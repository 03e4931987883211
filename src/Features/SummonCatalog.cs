/*
 * Holds what was learned about each spawning staff and renders it as a readable multi-line report.
 * A SummonCatalog owns a list of StaffInfo, each StaffInfo a list of VariantInfo, and each
 * VariantInfo the item names of one spawned creature plus its named ItemSetInfo sets. All these
 * lists are readonly fields, so a builder fills them in place instead of assigning new ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BetterSummon.Features;

/// <summary>Tout ce que le mod sait des bâtons d'invocation installés. Construit une fois.</summary>
public sealed class SummonCatalog
{
    public readonly List<StaffInfo> Staffs = new();

    public string Report()
    {
        var sb = new StringBuilder();
        // The count is of entries, not items: one item whose several attacks spawn creatures
        // appears several times.
        sb.AppendLine($"{Staffs.Count} bâton(s) d'invocation trouvé(s)");

        foreach (var staff in Staffs)
        {
            sb.AppendLine($"── {staff.StaffPrefab} ({staff.StaffName}) → projectile {staff.ProjectilePrefab}, "
                        + $"max {staff.MaxSpawned}"
                        + (staff.MaxFromWeaponLevel ? " (= niveau de l'arme)" : "")
                        + (staff.CommandOnSpawn ? ", suit le lanceur" : "")
                        + $", {staff.LevelUpSteps} palier(s) de compétence");

            foreach (var v in staff.Variants)
            {
                sb.AppendLine($"   • {v.Prefab} « {v.CreatureName} »"
                            + (v.UnsummonDistance > 0 ? $", renvoi au-delà de {v.UnsummonDistance} m" : "")
                            + (v.Commandable ? ", commandable" : ""));

                Append(sb, "défaut", v.DefaultItems);
                Append(sb, "armes", v.RandomWeapons);
                Append(sb, "boucliers", v.RandomShields);
                Append(sb, "armures", v.RandomArmors);
                foreach (var set in v.RandomSets)
                {
                    sb.AppendLine($"       set « {set.Name} » : {string.Join(", ", set.Items)}");
                }
            }
        }

        // TrimEnd drops the newline left by the last AppendLine, so the report ends on its last
        // entry.
        return sb.ToString().TrimEnd();

        // An empty list prints no line at all. A null name marks an empty slot in a random table
        // and prints as "(aucun)", so slot positions stay visible.
        static void Append(StringBuilder sb, string label, IReadOnlyList<string> items)
        {
            if (items.Count > 0)
            {
                sb.AppendLine($"       {label} : {string.Join(", ", items.Select(i => i ?? "(aucun)"))}");
            }
        }
    }
}

public sealed class StaffInfo
{
    public string StaffPrefab = "";
    public string StaffName = "";
    public string ProjectilePrefab = "";
    public int MaxSpawned;
    public bool MaxFromWeaponLevel;
    public bool CommandOnSpawn;
    public int LevelUpSteps;
    public readonly List<VariantInfo> Variants = new();
}

public sealed class VariantInfo
{
    public string Prefab = "";
    public string CreatureName = "";
    public float UnsummonDistance;
    public bool Commandable;
    public readonly List<string> DefaultItems = new();
    public readonly List<string> RandomWeapons = new();
    public readonly List<string> RandomShields = new();
    public readonly List<string> RandomArmors = new();
    public readonly List<ItemSetInfo> RandomSets = new();
}

public sealed class ItemSetInfo
{
    public string Name = "";
    public readonly List<string> Items = new();
}
