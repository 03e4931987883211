/*
 * Runs the example host end to end on typed action scripts and checks its printed output: startup
 * and unpatching, the debug catalogue, casting by click, set cycling, the radial menu, dismissal,
 * follower formation, stance and guard orders. Most tests locate summoned creatures through
 * Creatures, which pulls creature lines and their X and Z positions out of the output.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BetterSummon.Tests;

/// <summary>Each job, run from the example host on the actions a player types.</summary>
public class HostTests
{
    /// <summary>
    /// Matches whole lines that start with the prefab name plus "(Clone) " and contain " à (x, z)",
    /// taking the two space-free tokens in the brackets as X and Z. For example,
    /// "Boar_spiritcaller(Clone) ... à (1.5, 3)" gives X 1.5 and Z 3.
    /// </summary>
    private static (string Line, float X, float Z)[] Creatures(string output, string prefab)
        => Regex.Matches(output, $@"^{prefab}\(Clone\) .* à \((\S+), (\S+)\).*$", RegexOptions.Multiline)
                .Select(m => (m.Value, float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value))).ToArray();

    [Fact]
    public void Start_applies_every_patch_and_unpatches_at_the_end()
    {
        // An empty script lets the host start and stop with no actions, so only the load line and
        // the final count of remaining patches are checked.
        var output = Host.Run("");

        Assert.Contains("[Info   :BetterSummon] BetterSummon 1.0.0 chargé (8 patches, compilé pour Valheim 1.0.17)", output);
        Assert.Contains("patches restants : 0", output);
    }

    [Fact]
    public void Catalogue_is_built_once_when_the_world_is_ready()
    {
        // Debug = true in the config makes the catalogue log appear. The first line shows the
        // state before the world is ready, and the single match shows the catalogue is printed
        // only once.
        var output = Host.Run("", "Debug = true");

        Assert.Contains("catalogue en attente : ObjectDB=0 items, ZNetScene=null", output);
        Assert.Single(Regex.Matches(output, "Catalogue des invocations :"));
        Assert.Contains("3 bâton(s) d'invocation trouvé(s)", output);
        Assert.Contains("── StaffSkeleton (Bâton des morts) → projectile StaffSkeleton_projectile, max 4 " +
                        "(= niveau de l'arme), suit le lanceur, 2 palier(s) de compétence", output);
        Assert.Contains("   • Boar_spiritcaller « Sanglier », renvoi au-delà de 50 m, commandable", output);
        Assert.Contains("       boucliers : ShieldWood, ShieldBronzeBuckler, (aucun)", output);
        Assert.Contains("       set « Log » : TrollLog", output);
    }

    [Fact]
    public void Click_casts_the_chosen_equipment()
    {
        // One click with the skeleton staff yields two skeletons, both armed as the first variant
        // (wood shield and sword) and both following.
        var output = Host.Run("equip StaffSkeleton; click; show");

        var skeletons = Creatures(output, "Skeleton_Friendly");
        Assert.Equal(2, skeletons.Length);
        Assert.All(skeletons, s => Assert.Contains("[ShieldWood, skeleton_sword2]", s.Line));
        Assert.All(skeletons, s => Assert.Contains(" suit,", s.Line));
    }

    [Fact]
    public void Next_selects_the_next_set_and_click_keeps_it()
    {
        // The first next shows Tronc, the click casts with it, and the second next moves on to
        // Poings. Split(' ')[1] takes each troll line's bracketed item list: two lines carry
        // TrollLog and one is empty.
        var output = Host.Run("equip StaffTroll; next; click; next; show");

        Assert.Contains("[TopLeft] Tronc\n[TopLeft] Poings", output);
        var trolls = Creatures(output, "Troll_Summoned").Select(t => t.Line.Split(' ')[1]);
        Assert.Equal(new[] { "[TrollLog]", "[TrollLog]", "[]" }, trolls);
    }

    [Fact]
    public void Hold_opens_the_radial_and_casts_nothing()
    {
        // Holding opens the radial titled with the staff's name. The check mark sits on entry 0,
        // the default selection, and no skeleton is cast.
        var output = Host.Run("equip StaffSkeleton; hold; show");

        Assert.Contains("radial « Bâton des morts »\n" +
                        "  0 : Épée + bouclier bois  ✓ [ShieldWood]\n" +
                        "  1 : Épée + bouclier bronze [ShieldBronzeBuckler]\n" +
                        "  2 : Épée [SwordBronze]\n" +
                        "  3 : Archer [Bow]\n" +
                        "  4 : Posture : Agressive [SwordIron]\n" +
                        "  5 : Ordre : Suivre [CapeDeerHide]\n" +
                        "  6 : Renvoyer [TrophySkeleton]\n", output);
        Assert.Empty(Creatures(output, "Skeleton_Friendly"));
    }

    [Fact]
    public void Pick_of_a_creature_casts_it_once_only_with_CastOnSelect()
    {
        // Entry 1 is a creature choice. The same script runs twice, once with the default config
        // and once with CastOnSelect off.
        const string actions = "equip StaffWild; hold; pick 1; wait 3; show";

        var boars = Creatures(Host.Run(actions), "Boar_spiritcaller");
        Assert.Single(boars);
        Assert.Empty(Creatures(Host.Run(actions, "CastOnSelect = false"), "Boar_spiritcaller"));
    }

    [Fact]
    public void Dismiss_unsummons_the_players_summons()
    {
        // The first dismiss removes the two skeletons cast by the click, and its label shows that
        // count. The second dismiss finds nothing left.
        var output = Host.Run("equip StaffSkeleton; click; hold; pick 6; show; hold; pick 6");

        Assert.Contains("  6 : Renvoyer (2) [TrophySkeleton]", output);
        Assert.Contains("[Center] 2 invocation(s) renvoyée(s)", output);
        Assert.Empty(Creatures(output, "Skeleton_Friendly"));
        Assert.Contains("[Center] Aucune invocation", output);
    }

    [Fact]
    public void Followers_end_on_distinct_slots_behind_the_walking_player()
    {
        // Two clicks give four skeletons, and after walking to (0, 20) they get four seconds to
        // settle. The distinct-slot check then requires every pair to differ by more than 1 in
        // |dx| + |dz|.
        var output = Host.Run("equip StaffSkeleton; click; click; walk 0 20; wait 4; show");

        var skeletons = Creatures(output, "Skeleton_Friendly");
        Assert.Equal(4, skeletons.Length);
        // Slots lie on an arc of radius 2.5 behind the player, at (0, 20).
        Assert.All(skeletons, s => Assert.InRange(MathF.Sqrt(s.X * s.X + (s.Z - 20f) * (s.Z - 20f)), 1.5f, 3.5f));
        // A Z below 20.5 puts them behind the player, who walked in the +Z direction.
        Assert.All(skeletons, s => Assert.True(s.Z < 20.5f, s.Line));
        foreach (var a in skeletons)
            foreach (var b in skeletons.Where(b => b != a))
                Assert.True(MathF.Abs(a.X - b.X) + MathF.Abs(a.Z - b.Z) > 1f, a.Line + " / " + b.Line);
    }

    [Fact]
    public void Passive_zeroes_the_ranges_and_aggressive_restores_them()
    {
        // Entry 4 toggles the stance. The first pick sets passive and the second restores
        // aggressive, each followed by a show of the two skeletons.
        var output = Host.Run("equip StaffSkeleton; click; hold; pick 4; wait 1; show; hold; pick 4; wait 1; show");

        Assert.Contains("[TopLeft] Invocations : posture passive", output);
        Assert.Contains("[TopLeft] Invocations : posture agressive", output);
        var lines = Creatures(output, "Skeleton_Friendly");
        // Take(2) are the lines of the first show, and Skip(2) are those of the second.
        Assert.All(lines.Take(2), s => Assert.EndsWith("ouïe 0 vue 0", s.Line));
        Assert.All(lines.Skip(2), s => Assert.EndsWith("ouïe 20 vue 30", s.Line));
    }

    [Fact]
    public void A_guard_stays_while_the_player_is_near_and_follows_past_the_leash()
    {
        // Entry 5 sets the guard order. Each of the three shows lists the same two skeletons,
        // giving six lines in order.
        var output = Host.Run("equip StaffSkeleton; click; wait 2; hold; pick 5; wait 2; show; " +
                              "walk 0 10; wait 1; show; walk 0 40; wait 5; show");

        Assert.Contains("[TopLeft] Invocations : garder", output);
        var lines = Creatures(output, "Skeleton_Friendly");
        Assert.Equal(6, lines.Length);
        Assert.All(lines, s => Assert.Contains(" garde,", s.Line));
        // Near the player they hold their point; past the leash they came back within it.
        Assert.Equal(lines[0].Z, lines[2].Z);
        Assert.All(lines.Skip(4), s => Assert.InRange(40f - s.Z, 10f, 20f));
    }
}
