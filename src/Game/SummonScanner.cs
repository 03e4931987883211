/*
 * Walks the loaded item database and builds a SummonCatalog describing every item whose attacks
 * spawn creatures. For each item, the projectile and trigger objects of both attacks are checked
 * for a SpawnAbility. Each hit becomes one StaffInfo through Describe, which reads the ability's
 * limits and each spawnable prefab's name, leash distance and equipment tables. Staffs that set
 * their creatures to follow the caster also add those prefab names to PlayerSummonPrefabs. Scan
 * dereferences the game singletons without checks, so it should run only once Ready is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BetterSummon.Features;
using HarmonyLib;
using UnityEngine;

namespace BetterSummon.Game;

/// <summary>
/// Parcourt ObjectDB une fois la base chargée : tous les items qui possèdent un SpawnAbility
/// dans leur attaque, et toutes les variantes déclarées derrière.
/// </summary>
internal static class SummonScanner
{
    /// <summary>Prefabs qui sont des invocations du joueur.</summary>
    public static readonly HashSet<string> PlayerSummonPrefabs = new();

    /// <summary>
    /// Ready requires an item list that is already filled, not just an ObjectDB instance, and Scan
    /// relies on all three conditions.
    /// </summary>
    public static bool Ready => ObjectDB.instance != null && ObjectDB.instance.m_items.Count > 0
                                && ZNetScene.instance != null;

    public static SummonCatalog Scan()
    {
        var catalog = new SummonCatalog();

        foreach (var go in ObjectDB.instance.m_items)
        {
            // Unity's bool conversion also treats destroyed objects as missing, and items without
            // an ItemDrop are skipped.
            var item = go ? go.GetComponent<ItemDrop>() : null;
            if (item == null)
            {
                continue;
            }

            var shared = item.m_itemData.m_shared;

            // Deux attaques : primaire et secondaire, traitées de la même façon.
            var triggers = new[]
            {
                shared.m_attack?.m_attackProjectile,
                shared.m_attack?.m_spawnOnTrigger,
                shared.m_secondaryAttack?.m_attackProjectile,
                shared.m_secondaryAttack?.m_spawnOnTrigger
            };

            // Absent attacks leave null entries here; the bool check on source skips them.
            foreach (var source in triggers)
            {
                var ability = source ? source.GetComponent<SpawnAbility>() : null;
                if (ability == null)
                {
                    continue;
                }

                // source is non-null here because a SpawnAbility was found on it.
                var staff = Describe(go, shared, source!, ability);
                catalog.Staffs.Add(staff);

                if (!staff.CommandOnSpawn)
                {
                    continue; // ne suit pas le lanceur : pas une invocation du joueur
                }

                // The set removes duplicates when several staffs spawn the same prefab.
                foreach (var variant in staff.Variants)
                {
                    PlayerSummonPrefabs.Add(variant.Prefab);
                }
            }
        }

        return catalog;
    }

    private static StaffInfo Describe(GameObject itemPrefab, ItemDrop.ItemData.SharedData shared,
                                      GameObject projectile, SpawnAbility ability)
    {
        var staff = new StaffInfo
        {
            StaffPrefab = itemPrefab.name,
            StaffName = Localization.instance.Localize(shared.m_name),
            ProjectilePrefab = projectile.name,
            MaxSpawned = ability.m_maxSpawned,
            MaxFromWeaponLevel = ability.m_setMaxInstancesFromWeaponLevel,
            CommandOnSpawn = ability.m_commandOnSpawn,
            LevelUpSteps = ability.m_levelUpSettings?.Count ?? 0
        };

        // A null spawn list is read as empty, and null entries are skipped, so a variant always
        // has a prefab name.
        foreach (var spawned in ability.m_spawnPrefab ?? Array.Empty<GameObject>())
        {
            if (spawned == null)
            {
                continue;
            }

            var variant = new VariantInfo { Prefab = spawned.name };

            var character = spawned.GetComponent<Character>();
            if (character != null)
            {
                variant.CreatureName = Localization.instance.Localize(character.m_name);
            }

            var tameable = spawned.GetComponent<Tameable>();
            if (tameable != null)
            {
                variant.UnsummonDistance = tameable.m_unsummonDistance;
                variant.Commandable = tameable.m_commandable;
            }

            var humanoid = spawned.GetComponent<Humanoid>();
            if (humanoid != null)
            {
                // Default items drop empty slots, but the random tables keep them as null through
                // Name. That keeps each list position equal to the game array index that
                // Variants.For records and SeedFinder compares against a roll over the full array
                // length.
                variant.DefaultItems.AddRange(humanoid.m_defaultItems.Where(i => i).Select(i => i.name));
                variant.RandomWeapons.AddRange(humanoid.m_randomWeapon.Select(Name));
                variant.RandomShields.AddRange(humanoid.m_randomShield.Select(Name));
                variant.RandomArmors.AddRange(humanoid.m_randomArmor.Select(Name));
                // Every set is added even if all its items are missing, so set positions also
                // match the game array.
                foreach (var set in humanoid.m_randomSets)
                {
                    var info = new ItemSetInfo { Name = set.m_name };
                    info.Items.AddRange(set.m_items.Where(i => i).Select(i => i.name));
                    variant.RandomSets.Add(info);
                }
            }

            staff.Variants.Add(variant);
        }

        return staff;
    }

    /// <summary>Nom du prefab, ou null s'il n'y en a pas.</summary>
    private static string? Name(GameObject go) => go ? go.name : null;
}
