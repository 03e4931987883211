// Stand-in for the Unity engine (not served): objects, game objects and their components with
// the Awake/Start/OnDestroy calls Unity makes, Instantiate, vectors, a clock that the host
// advances, and a small seeded random generator. No rendering, physics or scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private static int s_nextId;
    private readonly int _id = ++s_nextId;
    private bool _destroyed;

    public virtual string name { get; set; } = "";

    public int GetInstanceID() => _id;

    // A destroyed object tests as null and false, as in Unity.
    public static implicit operator bool(Object o) => o is not null && !o._destroyed;

    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => ReferenceEquals(this, other);

    public override int GetHashCode() => _id;

    /// <summary>
    /// Copies a game object, or the one a component stands on, with its children: the copy is
    /// active and wakes, even where the original, a prefab, is kept inactive. Public fields are
    /// copied and those that point inside the original point inside the copy.
    /// </summary>
    public static T Instantiate<T>(T original) where T : Object
    {
        var root = original as GameObject ?? ((Component)(Object)original).gameObject;
        var map = new Dictionary<Object, Object>();
        var clone = root.CopyTree(map);
        clone.name += "(Clone)";
        foreach (var copy in map.Values.OfType<Component>())
            foreach (var field in PublicFields(copy))
                if (field.GetValue(copy) is Object o && map.TryGetValue(o, out var mapped))
                    field.SetValue(copy, mapped);
        foreach (var go in map.Values.OfType<GameObject>())
            go.SetActive(true);
        return (T)map[original];
    }

    public static void Destroy(Object obj)
    {
        if (!obj) return;
        if (obj is GameObject go)
        {
            foreach (var c in go.Components.ToList()) Destroy(c);
        }
        else if (obj is Component c)
        {
            c.Send("OnDestroy");
            c.gameObject.Components.Remove(c);
        }
        obj._destroyed = true;
    }

    internal static IEnumerable<FieldInfo> PublicFields(object o)
        => o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !f.IsInitOnly);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();

    public GameObject(string name = "")
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Components.Add(transform);
    }

    public Transform transform { get; }

    public bool activeSelf { get; private set; } = true;

    public T AddComponent<T>() where T : Component
    {
        var c = (T)Activator.CreateInstance(typeof(T), true);
        c.gameObject = this;
        Components.Add(c);
        if (activeSelf) c.Wake();
        return c;
    }

    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

    /// <summary>Activating wakes the components that have not woken yet.</summary>
    public void SetActive(bool value)
    {
        activeSelf = value;
        if (!value) return;
        foreach (var c in Components.ToList()) c.Wake();
    }

    internal GameObject CopyTree(Dictionary<Object, Object> map)
    {
        var clone = new GameObject(name) { activeSelf = false };
        map[this] = clone;
        map[transform] = clone.transform;
        clone.transform.position = transform.position;
        clone.transform.forward = transform.forward;
        foreach (var c in Components.Where(c => c is not Transform))
        {
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            foreach (var field in PublicFields(c)) field.SetValue(copy, field.GetValue(c));
            copy.gameObject = clone;
            clone.Components.Add(copy);
            map[c] = copy;
        }
        foreach (var child in transform.Children)
            child.gameObject.CopyTree(map).transform.SetParent(clone.transform);
        return clone;
    }
}

public class Component : Object
{
    private bool _awake;

    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    /// <summary>Awake then Start, once, as Unity calls them on an active object.</summary>
    internal void Wake()
    {
        if (_awake) return;
        _awake = true;
        Send("Awake");
        Send("Start");
    }

    /// <summary>Calls the most derived method of that name, private ones included.</summary>
    internal void Send(string message)
    {
        for (var type = GetType(); type != null; type = type.BaseType)
        {
            var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                                 | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (method == null) continue;
            method.Invoke(this, null);
            return;
        }
    }
}

public class MonoBehaviour : Component
{
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

public sealed class Transform : Component
{
    internal readonly List<Transform> Children = new();

    private Transform _parent;

    public Vector3 position;
    public Vector3 forward = new(0f, 0f, 1f);

    public void SetParent(Transform p)
    {
        _parent?.Children.Remove(this);
        _parent = p;
        p?.Children.Add(this);
    }
}

public sealed class Sprite : Object
{
}

public struct Vector3(float x, float y, float z)
{
    public float x = x;
    public float y = y;
    public float z = z;

    public static Vector3 zero => default;

    public float sqrMagnitude => x * x + y * y + z * z;

    public float magnitude => (float)Math.Sqrt(sqrMagnitude);

    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
}

/// <summary>The host advances the clock, one frame at a time.</summary>
public static class Time
{
    public static float time;
    public static float deltaTime;
}

public static class Mathf
{
    public static int Max(int a, int b) => Math.Max(a, b);
}

/// <summary>A seeded generator of its own (a 32-bit mix of a counter), one global state as in Unity.</summary>
public static class Random
{
    public struct State
    {
        internal uint Counter;
    }

    public static State state { get; set; }

    public static void InitState(int seed) => state = new State { Counter = (uint)seed };

    /// <summary>An int from min, included, to max, excluded; min when the range is empty.</summary>
    public static int Range(int min, int max)
    {
        var s = state;
        var z = s.Counter += 0x9E3779B9;
        state = s;
        z = (z ^ (z >> 16)) * 0x85EBCA6B;
        z = (z ^ (z >> 13)) * 0xC2B2AE35;
        z ^= z >> 16;
        return max <= min ? min : min + (int)(z % (uint)(max - min));
    }
}
