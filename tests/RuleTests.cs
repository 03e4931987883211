/*
 * Unit checks of the plugin's standalone rules, each called directly without the host:
 * patch-target reporting, telling a click from a hold, stored per-staff selections, building
 * radial variants, the one-shot cast request tied to the radial, formation slot offsets and the
 * guard decision. Only the CastRequest test builds game objects, using the radial menu types to
 * open and pick from a one-element radial.
 */
using System.Linq;
using BetterSummon.Features;
using BetterSummon.Game;
using UnityEngine;
using Valheim.UI;
using Xunit;

namespace BetterSummon.Tests;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void Missing_names_the_targets_that_were_not_patched()
    {
        // Three of the targets are marked patched, and Missing reports the rest by "Type.Method"
        // name. Five left over means eight targets in all.
        var patched = new[] { typeof(ZNetScene).GetMethod("Awake"), typeof(ObjectDB).GetMethod("Awake"),
                              typeof(Humanoid).GetMethod("Awake") };

        var missing = PatchTargets.Missing(patched).ToList();

        Assert.Equal(5, missing.Count);
        Assert.Contains("ObjectDB.CopyOtherDB", missing);
        Assert.DoesNotContain("ObjectDB.Awake", missing);
    }

    [Fact]
    public void ClickHold_tells_a_click_from_a_hold()
    {
        var g = new ClickHold();
        // The last argument acts as the hold threshold: a press at 0 released at 0.1, before 0.4 s
        // have passed, counts as a click.
        Assert.Equal(ClickHold.Action.None, g.Update(true, false, 0f, 0.4f));
        Assert.Equal(ClickHold.Action.Cast, g.Update(false, false, 0.1f, 0.4f));

        // The modifier counts where the click ends.
        g.Update(true, false, 1f, 0.4f);
        // The modifier is off at the press and on at the release, and the release yields CastNext.
        Assert.Equal(ClickHold.Action.CastNext, g.Update(false, true, 1.1f, 0.4f));

        // A hold opens the wheel once, and its release casts nothing.
        g.Update(true, false, 2f, 0.4f);
        // Pressed at 2.0 and still down at 2.4, the button reaches the 0.4 s threshold and the
        // wheel opens.
        Assert.Equal(ClickHold.Action.OpenWheel, g.Update(true, false, 2.4f, 0.4f));
        Assert.Equal(ClickHold.Action.None, g.Update(true, false, 2.5f, 0.4f));
        Assert.Equal(ClickHold.Action.None, g.Update(false, false, 2.6f, 0.4f));

        // After a reset, the release of the press in course is no click.
        g.Update(true, false, 3f, 0.4f);
        g.Reset();
        Assert.Equal(ClickHold.Action.None, g.Update(false, false, 3.1f, 0.4f));
    }

    [Fact]
    public void SelectionStore_skips_malformed_entries_and_stale_indices()
    {
        // The later StaffA=3 overrides StaffA=2. The entries broken (no '='), =1 (empty key) and
        // StaffB=x (no number) are all dropped.
        var map = SelectionStore.Decode("StaffA=2;broken;=1;StaffB=x;StaffC=1;StaffA=3");

        Assert.Equal(new[] { "StaffA", "StaffC" }, map.Keys.OrderBy(k => k));
        Assert.Equal(3, map["StaffA"]);
        Assert.Equal("StaffA=3;StaffC=1", SelectionStore.Encode(map));
        // A stored index must be below the variant count: 3 is out of range for 3 variants, so
        // StaffA falls back to 0.
        Assert.Equal(0, SelectionStore.Current(map, "StaffA", 3));
        Assert.Equal(1, SelectionStore.Current(map, "StaffC", 3));
        // Next steps from the stored 1 to 2, which wraps to 0 with only 2 variants.
        Assert.Equal(0, SelectionStore.Next(map, "StaffC", 2));
    }

    [Fact]
    public void Variants_come_from_creatures_sets_or_weapon_and_shield_pairs()
    {
        var several = new StaffInfo();
        several.Variants.Add(new VariantInfo { Prefab = "Wolf_spiritcaller" });
        several.Variants.Add(new VariantInfo { Prefab = "Custom", CreatureName = "Bête" });
        // Several prefabs give one Prefab entry each. Wolf_spiritcaller is labelled Loup, while
        // the unknown prefab uses its CreatureName.
        Assert.Equal(new[] { "Loup", "Bête" }, Variants.For(several).Select(v => v.Label));
        Assert.All(Variants.For(several), v => Assert.Equal(VariantKind.Prefab, v.Kind));

        var sets = new StaffInfo();
        sets.Variants.Add(new VariantInfo { Prefab = "Troll" });
        foreach (var name in new[] { "Log", "Unarmed", "Log" })
            sets.Variants[0].RandomSets.Add(new ItemSetInfo { Name = name });
        var bySet = Variants.For(sets);
        // Repeated set names merge: Log at indices 0 and 2 gives one Tronc entry holding both
        // indices.
        Assert.Equal(new[] { "Tronc", "Poings" }, bySet.Select(v => v.Label));
        Assert.Equal(new[] { 0, 2 }, bySet[0].SetIndices);

        var armed = new StaffInfo();
        armed.Variants.Add(new VariantInfo { Prefab = "Skeleton" });
        armed.Variants[0].RandomWeapons.AddRange(new[] { "skeleton_bow2", "skeleton_sword2" });
        armed.Variants[0].RandomShields.AddRange(new[] { "ShieldWood", null });
        var pairs = Variants.For(armed);
        // Weapons and shields pair up. The bow gets only the null shield (index 1), the sword gets
        // both shields, and the archer pair is listed first.
        Assert.Equal(new[] { "Archer", "Épée + bouclier bois", "Épée" }, pairs.Select(v => v.Label));
        Assert.Equal(new[] { 1 }, pairs[0].ShieldIndices);
        Assert.Equal(new[] { 1 }, pairs[1].WeaponIndices);

        var shieldsOnly = new StaffInfo();
        shieldsOnly.Variants.Add(new VariantInfo { Prefab = "Skeleton" });
        shieldsOnly.Variants[0].RandomShields.AddRange(new[] { "ShieldWood", null });
        // Shields with no weapons make no pairs, so the staff falls back to a single Prefab entry.
        Assert.Equal(VariantKind.Prefab, Assert.Single(Variants.For(shieldsOnly)).Kind);
    }

    [Fact]
    public void CastRequest_waits_for_the_radial_to_close_and_expires()
    {
        var radial = new GameObject("hud").AddComponent<RadialBase>();
        // The Hud's m_radialMenu points at this radial. CanOpen is set because Open returns at
        // once without it.
        radial.gameObject.AddComponent<Hud>().m_radialMenu = radial;
        radial.CanOpen = true;
        var element = new GameObject("element").AddComponent<RadialMenuElement>();
        // CloseOnInteract returns true, so Interact(0) sets Active to false.
        element.CloseOnInteract = () => true;
        var config = ScriptableObject.CreateInstance<OneElement>();
        config.Element = element;

        radial.Open(config);
        CastRequest.Arm();
        // The request is armed while the radial is still open, so it is not yet ready.
        Assert.False(CastRequest.Take());
        radial.Interact(0);
        // After the pick closes the radial, Take succeeds once, and the second call finds the
        // request consumed.
        Assert.True(CastRequest.Take());
        Assert.False(CastRequest.Take());

        CastRequest.Arm();
        // Moving the clock 2.5 s ahead makes the fresh request expire before it can be taken.
        Time.time += 2.5f;
        Assert.False(CastRequest.Take());
    }

    /// <summary>
    /// Takes its title from the object name through OpenRadialConfig and fills the radial with just
    /// the one element.
    /// </summary>
    private sealed class OneElement : OpenRadialConfig, IRadialConfig
    {
        public RadialMenuElement Element;

        public void InitRadialConfig(RadialBase radial) => radial.ConstructRadial(new[] { Element });
    }

    [Fact]
    public void SlotOffset_is_centred_behind_symmetric_and_capped_at_three_quarters()
    {
        // With three slots, radius 2 and spacing 1, the middle slot sits straight behind: side
        // offset 0, behind offset -2.
        var centre = Formation.SlotOffset(1, 3, 2f, 1f);
        Assert.Equal(0f, centre.SideOffset, 4);
        Assert.Equal(-2f, centre.BehindOffset, 4);

        var left = Formation.SlotOffset(0, 3, 2f, 1f);
        var right = Formation.SlotOffset(2, 3, 2f, 1f);
        Assert.Equal(-left.SideOffset, right.SideOffset, 4);
        Assert.Equal(left.BehindOffset, right.BehindOffset, 4);

        // Twenty creatures two metres apart on a 2 m circle: the ends stop at 135° from the back.
        var end = Formation.SlotOffset(19, 20, 2f, 2f);
        // At 135° the offsets are the radius times sin and cos of 45°, 2 × 0.70711 ≈ 1.414, with
        // the side offset negative and the behind offset positive.
        Assert.Equal(-2f * 0.70711f, end.SideOffset, 3);
        Assert.Equal(2f * 0.70711f, end.BehindOffset, 3);
    }

    [Fact]
    public void GuardLogic_decides_with_hysteresis()
    {
        // With the flag set, 18 equals the leash 20 minus the margin 2 and triggers Reanchor,
        // while 19 lies inside the band and does nothing.
        Assert.Equal(GuardStep.Reanchor, GuardLogic.Decide(true, 18f, 20f, 2f));
        Assert.Equal(GuardStep.None, GuardLogic.Decide(true, 19f, 20f, 2f));
        // With the flag clear, 20 at the leash still does nothing, and only 20.1 beyond it
        // triggers Resume. The 18–20 band keeps the two steps from flipping back and forth.
        Assert.Equal(GuardStep.None, GuardLogic.Decide(false, 20f, 20f, 2f));
        Assert.Equal(GuardStep.Resume, GuardLogic.Decide(false, 20.1f, 20f, 2f));
    }
}
