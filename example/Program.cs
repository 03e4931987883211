// The example host: it does BepInEx's part (loads the plug-in) and the game's (a small world,
// the local player, the frames), then reads the player's actions from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BetterSummon;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Valheim.UI;
using Object = UnityEngine.Object;

namespace Example;

internal static class Program
{
    /// <summary>
    /// Each simulated frame advances the clock by this many seconds, so one second of play is
    /// twenty calls to Frame.
    /// </summary>
    private const float FrameTime = 0.05f;
    private const string Help = "actions : equip NOM | click | next | hold | pick N | walk X Z | wait S | show";

    /// <summary>
    /// Item prefabs in creation order: Find searches them by name, and WakeWorld hands them to
    /// ObjectDB through the main menu's database.
    /// </summary>
    private static readonly List<GameObject> Items = new();
    /// <summary>
    /// Creature prefabs, which WakeWorld gives to ZNetScene.
    /// </summary>
    private static readonly List<GameObject> Prefabs = new();
    private static Player _player;

    private static void Main()
    {
        // Invariant culture makes float.Parse read "1.5" in walk and wait, and makes the F1 output
        // print a dot, whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        // BepInEx adds each plug-in as a component of its manager object: Awake runs then.
        var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        // The world is built only after the plug-in's Awake has run, so ObjectDB, ZNetScene, the
        // HUD and the player all wake with whatever it set up already in place.
        WakeWorld();
        _player = MakePlayer("Ragnhild");

        // The prompt is shown only to a person typing; input piped from a file gets none.
        var prompt = !Console.IsInputRedirected;
        Console.WriteLine(Help);
        while (true)
        {
            if (prompt) Console.Write("> ");
            var line = Console.ReadLine();
            // ReadLine gives null at the end of input, which ends the session.
            if (line == null) break;
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines are skipped. An unknown action or a wrong number of words makes Act
            // return false, and the help is printed again.
            if (words.Length > 0 && !Act(words)) Console.WriteLine(Help);
        }

        // Destroying the component calls the plug-in's OnDestroy. The count after it gives the
        // methods whose patch owners still include the plug-in's GUID.
        Object.Destroy(plugin);
        Console.WriteLine("patches restants : "
                          + Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.PluginGuid)));
    }

    private static bool Act(string[] words)
    {
        // Read once here for the hold and pick actions, which both need to know whether the radial
        // is open.
        var radial = Hud.instance.m_radialMenu;
        switch (words[0])
        {
            case "equip" when words.Length == 2:
                var item = ObjectDB.instance.GetItemPrefab(words[1]);
                // An unknown name leaves the player empty-handed, so a later click fires nothing.
                _player.m_rightItem = item ? item.GetComponent<ItemDrop>().m_itemData : null;
                Console.WriteLine(item ? $"en main : {words[1]}" : $"objet inconnu : {words[1]}");
                return true;
            case "click":
                Press(0f);
                return true;
            case "next":
                // The configured button is held only for this one click and cleared afterwards, so
                // later presses are plain clicks.
                ZInput.m_held.Add(Plugin.Cfg.NextVariantButton.Value);
                Press(0f);
                ZInput.m_held.Clear();
                return true;
            case "hold":
                // Held one frame longer than HoldSeconds so that the hold passes the threshold:
                // with the default 0.4, the loop runs to 0.45 s before the release.
                Press(Plugin.Cfg.HoldSeconds.Value + FrameTime);
                // When the hold opened the radial, its elements are listed with the numbers that
                // pick takes.
                if (radial.Active) ShowRadial(radial);
                return true;
            case "pick" when words.Length == 2 && int.TryParse(words[1], out var n):
                // The index must fall inside the open radial's elements. Either way, half a second
                // of frames follows (ten at 0.05 s), so the AI runs on whatever the choice
                // changed.
                if (radial.Active && n >= 0 && n < radial.Elements.Count) radial.Interact(n);
                else Console.WriteLine("aucun élément de radial ouvert à ce numéro");
                Frames(0.5f);
                return true;
            case "walk" when words.Length == 3:
                // The two numbers are x and z; y stays zero on the ground plane.
                Walk(new Vector3(float.Parse(words[1]), 0f, float.Parse(words[2])));
                return true;
            case "wait" when words.Length == 2:
                Frames(float.Parse(words[1]));
                return true;
            case "show":
                Show();
                return true;
            default:
                return false;
        }
    }

    /// <summary>Attack pressed for one frame, held for the given seconds, then released.</summary>
    private static void Press(float heldSeconds)
    {
        // Only this first frame has attack set, so a press fires the weapon once however long it
        // is held. With zero seconds the loop runs no frame, and a click is two frames.
        Frame(Vector3.zero, true, true);
        for (var t = 0f; t < heldSeconds; t += FrameTime) Frame(Vector3.zero, false, true);
        // The release frame clears both flags.
        Frame(Vector3.zero, false, false);
    }

    private static void Frames(float seconds)
    {
        // Zero or negative seconds run no frame.
        for (var t = 0f; t < seconds; t += FrameTime) Frame(Vector3.zero, false, false);
    }

    private static void Walk(Vector3 target)
    {
        while (true)
        {
            var way = target - _player.transform.position;
            var length = way.magnitude;
            // Stops within a centimetre of the target.
            if (length < 0.01f) break;
            // The move share is capped at 1 and shrinks near the target, so the last step lands on
            // it. At walk speed 4 a frame covers 0.2 m, and with 0.1 m left the share is 0.5.
            Frame(way / length * Math.Min(1f, length / (_player.m_walkSpeed * FrameTime)), false, false);
        }
        // One more frame with no move sets the player's velocity back to zero and gives the AI a
        // turn after arrival.
        Frame(Vector3.zero, false, false);
    }

    /// <summary>One frame: the clock, the player's input, then every creature's AI.</summary>
    private static void Frame(Vector3 move, bool attack, bool attackHold)
    {
        // The clock moves before input and AI, so TakeInput and every Move this frame see the new
        // time and step.
        Time.deltaTime = FrameTime;
        Time.time += FrameTime;
        var input = PlayerController.TakeInput();
        // While PlayerController delays input, the attack flags are dropped but the move still
        // goes through.
        _player.SetControls(move, attack && input, attackHold && input);
        // The copy lets characters be added or removed while the AI runs. A destroyed character
        // tests false and is skipped, and any character without a MonsterAI, such as the player,
        // is passed over.
        foreach (var c in Character.GetAllCharacters().ToList())
            if (c) c.GetComponent<MonsterAI>()?.UpdateAI(FrameTime);
    }

    private static void ShowRadial(RadialBase radial)
    {
        Console.WriteLine($"radial « {radial.Title} »");
        for (var i = 0; i < radial.Elements.Count; i++)
        {
            var icon = radial.Elements[i].m_icon;
            // An icon whose object is inactive is shown as having none. Otherwise the sprite's
            // name is shown, which Item sets to the item's name.
            Console.WriteLine($"  {i} : {radial.Elements[i].Name} [{(icon.gameObject.activeSelf ? icon.sprite.name : "sans icône")}]");
        }
    }

    private static void Show()
    {
        var p = _player.transform.position;
        Console.WriteLine($"{_player.GetPlayerName()} à ({p.x:F1}, {p.z:F1})");
        // Every non-player here comes from Creature and so has a MonsterAI, which the lines below
        // rely on.
        foreach (var c in Character.GetAllCharacters().Where(c => !c.IsPlayer()))
        {
            var ai = c.GetComponent<MonsterAI>();
            var pos = c.transform.position;
            // Only humanoids carry an inventory, and its items are named by their drop prefab. A
            // plain Character shows empty brackets.
            var items = c is Humanoid h ? string.Join(", ", h.m_inventory.Select(i => i.m_dropPrefab.name)) : "";
            // A follow target means the creature follows; none means it holds its place.
            var order = ai.GetFollowTarget() ? "suit" : "garde";
            Console.WriteLine($"{c.gameObject.name} [{items}] à ({pos.x:F1}, {pos.z:F1}) {order}, " +
                              $"ouïe {ai.m_hearRange:0.#} vue {ai.m_viewRange:0.#}");
        }
    }

    // ── the world ────────────────────────────────────────────────

    /// <summary>
    /// Wakes ObjectDB while it is still empty, then ZNetScene, then fills ObjectDB from the main
    /// menu's: the three hooks run, and the last finds the world ready.
    /// </summary>
    private static void WakeWorld()
    {
        // Items and creature prefabs must exist before the databases receive them.
        BuildWorld();

        var game = new GameObject("_GameMain");
        // Added on an active object, ObjectDB wakes at once and becomes ObjectDB.instance while
        // still empty.
        var db = game.AddComponent<ObjectDB>();

        var scene = new GameObject("_ZNetScene");
        // Kept inactive while its prefab list is filled, so ZNetScene's Awake runs at
        // SetActive(true) with every creature already listed.
        scene.SetActive(false);
        scene.AddComponent<ZNetScene>().m_prefabs.AddRange(Prefabs);
        scene.SetActive(true);

        // This database stands on an inactive prefab, so it never wakes, and ObjectDB.instance
        // stays the world's.
        var menu = Prefab("_MainMenu").AddComponent<ObjectDB>();
        menu.m_items.AddRange(Items);
        // The copy fills the world's database last, when ZNetScene is already awake.
        db.CopyOtherDB(menu);

        // Hud wakes here and becomes Hud.instance, from which Act reads the radial.
        var hud = game.AddComponent<Hud>();
        hud.m_radialMenu = game.AddComponent<RadialBase>();
        // The element template gets an Icon child with an Image, which ShowRadial later reads
        // through m_icon.
        var element = Prefab("EmoteElement").AddComponent<RadialMenuElement>();
        var icon = new GameObject("Icon");
        icon.transform.SetParent(element.transform);
        element.m_icon = icon.AddComponent<Image>();
        RadialData.SO = ScriptableObject.CreateInstance<RadialData>();
        RadialData.SO.EmoteElement = element;
    }

    private static void BuildWorld()
    {
        // Items come first because the creatures below look up their gear with Find. Each item
        // uses its prefab name as its label.
        foreach (var name in new[] { "SwordIron", "SwordBronze", "Bow", "ShieldWood", "ShieldBronzeBuckler",
                                     "skeleton_sword2", "skeleton_bow2", "TrollLog", "Raspberry", "CapeDeerHide",
                                     "Hoe", "TrophySkeleton", "TrophyWolf", "TrophyBoar", "TrophyBjorn" })
            Item(name, name);

        var skeleton = Creature<Humanoid>("Skeleton_Friendly", "Squelette", 0.5f);
        skeleton.m_randomWeapon = new[] { Find("skeleton_sword2"), Find("skeleton_bow2") };
        // The null entry lets a skeleton's seeded draw give it no shield, since Give skips a null
        // prefab.
        skeleton.m_randomShield = new[] { Find("ShieldWood"), Find("ShieldBronzeBuckler"), null };
        // Two skeletons a cast; the limit on those alive is then raised from 3 to 4.
        var skeletons = Staff("StaffSkeleton", "Bâton des morts", 2, skeleton);
        skeletons.m_maxSpawned = 4;
        skeletons.m_setMaxInstancesFromWeaponLevel = true;
        skeletons.m_levelUpSettings.Add(new SpawnAbility.LevelUpSettings());
        skeletons.m_levelUpSettings.Add(new SpawnAbility.LevelUpSettings());

        // One creature a cast, each drawn at random from the three. Their $enemy_ labels are
        // localised by the words added below.
        Staff("StaffWild", "Bâton des esprits", 1, Creature<Character>("Wolf_spiritcaller", "$enemy_wolf", 0.6f),
              Creature<Character>("Boar_spiritcaller", "$enemy_boar", 0.5f),
              Creature<Character>("Bjorn_spiritcaller", "$enemy_bjorn", 1.2f));
        Localization.instance.AddWord("enemy_wolf", "Loup");
        Localization.instance.AddWord("enemy_boar", "Sanglier");
        Localization.instance.AddWord("enemy_bjorn", "Ours");

        var troll = Creature<Humanoid>("Troll_Summoned", "Troll", 1.2f);
        // The set is drawn from the troll's seed: Unarmed gives nothing, and Log gives the
        // TrollLog.
        troll.m_randomSets = new[]
        {
            new Humanoid.ItemSet { m_name = "Unarmed" },
            new Humanoid.ItemSet { m_name = "Log", m_items = new[] { Find("TrollLog") } }
        };
        Staff("StaffTroll", "Bâton du troll", 1, troll);
    }

    /// <summary>A prefab is kept inactive: it never wakes, its instances do.</summary>
    private static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        // Components added while the object is inactive don't wake. Instantiate activates its
        // copy, which does.
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// First throws if no item has that name, so items must be made before the creatures that use
    /// them.
    /// </summary>
    private static GameObject Find(string item) => Items.First(i => i.name == item);

    private static void Item(string name, string label, Attack attack = null)
    {
        var go = Prefab(name);
        var data = go.AddComponent<ItemDrop>().m_itemData;
        // The $item_ token resolves through the word added below; for SwordIron the key is
        // item_swordiron.
        data.m_shared.m_name = "$item_" + name.ToLowerInvariant();
        // The sprite carries the item's name, so the radial listing can show which icon it holds.
        data.m_shared.m_icon = new Sprite { name = name };
        data.m_shared.m_attack = attack;
        // Pointing back at its own prefab lets Show name the items a creature carries.
        data.m_dropPrefab = go;
        Localization.instance.AddWord("item_" + name.ToLowerInvariant(), label);
        Items.Add(go);
    }

    private static T Creature<T>(string name, string label, float radius) where T : Character
    {
        var go = Prefab(name);
        // ZNetView is added before the character because components wake in the order they were
        // added. On instantiation its Awake then creates the ZDO before the Character and Humanoid
        // Awake read it.
        go.AddComponent<ZNetView>();
        var character = go.AddComponent<T>();
        character.m_name = label;
        character.m_radius = radius;
        go.AddComponent<MonsterAI>();
        var tameable = go.AddComponent<Tameable>();
        tameable.m_unsummonDistance = 50f;
        tameable.m_commandable = true;
        Prefabs.Add(go);
        return character;
    }

    /// <summary>A staff whose attack fires a projectile that spawns these creatures.</summary>
    private static SpawnAbility Staff(string name, string label, int perCast, params Character[] creatures)
    {
        // The inactive projectile prefab is copied and woken each time the staff's attack fires
        // it.
        var projectile = Prefab(name + "_projectile");
        var ability = projectile.AddComponent<SpawnAbility>();
        ability.m_spawnPrefab = creatures.Select(c => c.gameObject).ToArray();
        ability.m_maxToSpawn = perCast;
        // Three alive at once unless the caller changes it, as the skeleton staff does.
        ability.m_maxSpawned = 3;
        // Spawned creatures are tamed, follow their caster and record his name.
        ability.m_commandOnSpawn = true;
        Item(name, label, new Attack { m_attackProjectile = projectile });
        return ability;
    }

    private static Player MakePlayer(string name)
    {
        var go = new GameObject("Player");
        // Inactive until the name and walk speed are set, so that Awake and Start see them.
        // ZNetView goes first so that Humanoid's Awake finds its ZDO.
        go.SetActive(false);
        go.AddComponent<ZNetView>();
        var player = go.AddComponent<Player>();
        player.m_playerName = name;
        player.m_walkSpeed = 4f;
        go.SetActive(true);
        // Set only after waking, as the local player the rest of the code reads.
        Player.m_localPlayer = player;
        return player;
    }
}
