// Stand-in for the game's own assembly (not served): the characters, AI, items, staffs and
// network objects that BetterSummon reads and patches, reduced to the plain work that their
// callers need on one local peer, in an open world with no obstacles.
// Methods that Harmony patches and that are called directly are kept out of line, so that a
// caller the JIT compiled never skips the patch.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Valheim.UI;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new();

    public string m_name = "";
    public ZNetView m_nview;
    public float m_radius = 0.5f;
    public float m_walkSpeed = 3f;
    public float m_runSpeed = 7f;
    private Vector3 _velocity;
    private bool _tamed;

    public static List<Character> GetAllCharacters() => s_characters;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_characters.Add(this);
    }

    private void OnDestroy() => s_characters.Remove(this);

    public virtual bool IsPlayer() => false;

    public bool IsTamed() => _tamed;

    public void SetTamed(bool tamed) => _tamed = tamed;

    public float GetRadius() => m_radius;

    public Vector3 GetVelocity() => _velocity;

    /// <summary>Moves at this velocity for dt seconds, facing where it goes.</summary>
    public void Move(Vector3 velocity, float dt)
    {
        _velocity = velocity;
        transform.position += velocity * dt;
        if (velocity.sqrMagnitude > 0f) transform.forward = velocity.normalized;
    }
}

public class Humanoid : Character
{
    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    public GameObject[] m_randomArmor = new GameObject[0];
    public GameObject[] m_randomShield = new GameObject[0];
    public ItemSet[] m_randomSets = new ItemSet[0];
    public int m_seed;
    public ItemDrop.ItemData m_rightItem;
    /// <summary>What it was given and equips, in the order given.</summary>
    public readonly List<ItemDrop.ItemData> m_inventory = new();

    public class ItemSet
    {
        public string m_name = "";
        public GameObject[] m_items = new GameObject[0];
    }

    /// <summary>The seed is the ZDO's, or a new one written there.</summary>
    public override void Awake()
    {
        base.Awake();
        var zdo = m_nview.GetZDO();
        m_seed = zdo.GetInt(ZDOVars.s_seed);
        if (m_seed != 0) return;
        m_seed = UnityEngine.Random.Range(1, int.MaxValue);
        zdo.Set(ZDOVars.s_seed, m_seed);
    }

    private void Start() => GiveDefaultItems();

    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;

    /// <summary>Draws from the seed, in this order: shield, weapon, armor, set.</summary>
    private void GiveDefaultItems()
    {
        foreach (var item in m_defaultItems) Give(item);
        UnityEngine.Random.InitState(m_seed);
        if (m_randomShield.Length > 0) Give(m_randomShield[UnityEngine.Random.Range(0, m_randomShield.Length)]);
        if (m_randomWeapon.Length > 0)
            m_rightItem = Give(m_randomWeapon[UnityEngine.Random.Range(0, m_randomWeapon.Length)]);
        if (m_randomArmor.Length > 0) Give(m_randomArmor[UnityEngine.Random.Range(0, m_randomArmor.Length)]);
        if (m_randomSets.Length > 0)
            foreach (var item in m_randomSets[UnityEngine.Random.Range(0, m_randomSets.Length)].m_items) Give(item);
    }

    private ItemDrop.ItemData Give(GameObject prefab)
    {
        if (!prefab) return null;
        var item = prefab.GetComponent<ItemDrop>().m_itemData;
        m_inventory.Add(item);
        return item;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public string m_playerName = "";
    public readonly Dictionary<string, string> m_customData = new();

    public static List<Player> GetAllPlayers() => GetAllCharacters().OfType<Player>().ToList();

    public override bool IsPlayer() => true;

    public string GetPlayerName() => m_playerName;

    public void Message(MessageHud.MessageType type, string msg) => System.Console.WriteLine($"[{type}] {msg}");

    /// <summary>
    /// One frame of input: walks along movedir (its length is the share of walking speed), and
    /// an attack with a weapon that has a projectile fires it, whose SpawnAbility then acts.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool attack, bool attackHold)
    {
        Move(movedir * m_walkSpeed, Time.deltaTime);
        var weapon = GetCurrentWeapon();
        var projectile = weapon?.m_shared.m_attack?.m_attackProjectile;
        if (!attack || !projectile) return;
        var shot = Object.Instantiate(projectile);
        shot.transform.position = transform.position;
        shot.GetComponent<SpawnAbility>()?.Setup(this, weapon);
    }
}

public class BaseAI : MonoBehaviour
{
    public Character m_character;
    public ZNetView m_nview;
    public float m_hearRange = 20f;
    public float m_viewRange = 30f;
    private Vector3 _patrolPoint;

    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    /// <summary>The game's own follow: closes in on go, running while it is far.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Follow(GameObject go, float dt)
    {
        var distance = Utils.DistanceXZ(go.transform.position, transform.position);
        if (distance < 3f) StopMoving();
        else MoveTo(dt, go.transform.position, 0f, distance > 10f);
    }

    /// <summary>A step toward point; true once within dist of it.</summary>
    public bool MoveTo(float dt, Vector3 point, float dist, bool run)
    {
        var way = point - transform.position;
        way.y = 0f;
        var length = way.magnitude;
        if (length <= System.Math.Max(dist, 0.05f))
        {
            StopMoving();
            return true;
        }
        var speed = run ? m_character.m_runSpeed : m_character.m_walkSpeed;
        m_character.Move(way / length * System.Math.Min(speed, length / dt), dt);
        return false;
    }

    public void StopMoving() => m_character.Move(Vector3.zero, 0f);

    /// <summary>Open ground: every point can be reached.</summary>
    public bool HavePath(Vector3 target) => true;

    public void SetPatrolPoint()
    {
        _patrolPoint = transform.position;
        m_nview.GetZDO().Set(ZDOVars.s_patrol, true);
    }

    public void ResetPatrolPoint() => m_nview.GetZDO().Set(ZDOVars.s_patrol, false);

    protected bool GetPatrolPoint(out Vector3 point)
    {
        point = _patrolPoint;
        return m_nview.GetZDO().GetBool(ZDOVars.s_patrol);
    }
}

public class MonsterAI : BaseAI
{
    public Character m_targetCreature;
    private GameObject _follow;

    public GameObject GetFollowTarget() => _follow;

    public void SetFollowTarget(GameObject go) => _follow = go;

    /// <summary>Follows its target, else holds its patrol point, else stands.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAI(float dt)
    {
        if (_follow) Follow(_follow, dt);
        else if (GetPatrolPoint(out var point)) MoveTo(dt, point, 1f, false);
        else StopMoving();
    }
}

public class Tameable : MonoBehaviour
{
    public ZNetView m_nview;
    public float m_unsummonDistance;
    public bool m_commandable;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    public void UnSummon() => Object.Destroy(gameObject);
}

public class SpawnAbility : MonoBehaviour
{
    public GameObject[] m_spawnPrefab = new GameObject[0];
    public int m_maxToSpawn = 1;
    public int m_maxSpawned;
    public bool m_setMaxInstancesFromWeaponLevel;
    public bool m_commandOnSpawn;
    public List<LevelUpSettings> m_levelUpSettings = new();

    public class LevelUpSettings
    {
    }

    /// <summary>
    /// Spawns its creatures, one of its prefabs each, beside the owner; with m_commandOnSpawn
    /// they are tamed and follow him, his name in their s_follow. The projectile is then spent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, ItemDrop.ItemData item)
    {
        for (var i = 0; i < Mathf.Max(1, m_maxToSpawn); i++)
        {
            var go = Object.Instantiate(m_spawnPrefab[UnityEngine.Random.Range(0, m_spawnPrefab.Length)]);
            go.transform.position = owner.transform.position + owner.transform.forward * 2f;
            if (!m_commandOnSpawn) continue;
            go.GetComponent<Character>().SetTamed(true);
            go.GetComponent<MonsterAI>().SetFollowTarget(owner.gameObject);
            go.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_follow, (owner as Player)?.GetPlayerName() ?? "");
        }
        Object.Destroy(gameObject);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public GameObject m_dropPrefab;

        public Sprite GetIcon() => m_shared.m_icon;

        public class SharedData
        {
            public string m_name = "";
            public Sprite m_icon;
            public Attack m_attack;
            public Attack m_secondaryAttack;
        }
    }
}

public class Attack
{
    public GameObject m_attackProjectile;
    public GameObject m_spawnOnTrigger;
}

/// <summary>One local peer: it owns every object, and every object has its ZDO from Awake on.</summary>
public class ZNetView : MonoBehaviour
{
    private ZDO _zdo;

    private void Awake() => _zdo = new ZDO();

    public bool IsValid() => _zdo != null;

    public bool IsOwner() => true;

    public void ClaimOwnership()
    {
    }

    public ZDO GetZDO() => _zdo;
}

public class ZDO
{
    private static int s_nextId;
    private readonly Dictionary<int, object> _values = new();

    public readonly int m_uid = ++s_nextId;

    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);

    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);

    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);

    public void Set(int hash, object value) => _values[hash] = value;

    private T Get<T>(int hash, T defaultValue) => _values.TryGetValue(hash, out var v) && v is T t ? t : defaultValue;
}

public static class ZDOVars
{
    public static readonly int s_follow = "follow".GetStableHashCode();
    public static readonly int s_seed = "seed".GetStableHashCode();
    public static readonly int s_patrol = "patrol".GetStableHashCode();
}

public static class StringExtensionMethods
{
    /// <summary>FNV-1a over the characters: the same on every runtime and every run.</summary>
    public static int GetStableHashCode(this string s)
    {
        var hash = 2166136261u;
        foreach (var c in s) hash = (hash ^ c) * 16777619u;
        return (int)hash;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new();

    public void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public readonly List<GameObject> m_items = new();

    public void Awake() => instance = this;

    /// <summary>Takes the items of another database, as a world takes the main menu's.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items.Clear();
        m_items.AddRange(other.m_items);
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public RadialBase m_radialMenu;

    private void Awake() => instance = this;

    public static bool InRadial() => instance && instance.m_radialMenu && instance.m_radialMenu.Active;
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public static class ZInput
{
    /// <summary>The buttons the player holds down, set by the host.</summary>
    public static readonly HashSet<string> m_held = new();

    public static bool GetButton(string name) => m_held.Contains(name);
}

public class PlayerController : MonoBehaviour
{
    private static float s_takeInputAfter;

    /// <summary>No input is taken for this many seconds.</summary>
    public static void SetTakeInputDelay(float delay) => s_takeInputAfter = Time.time + delay;

    public static bool TakeInput() => Time.time >= s_takeInputAfter;
}

public static class Utils
{
    public static float DistanceXZ(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, 0f, a.z - b.z).magnitude;
}

public class Localization
{
    private readonly Dictionary<string, string> _words = new();

    public static Localization instance { get; } = new();

    public void AddWord(string key, string value) => _words[key] = value;

    /// <summary>Each $token found in the word table is replaced by its word.</summary>
    public string Localize(string text)
        => Regex.Replace(text, @"\$(\w+)", m => _words.TryGetValue(m.Groups[1].Value, out var w) ? w : m.Value);
}
