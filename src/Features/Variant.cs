/*
 * One selectable choice for a staff; Kind decides which index arrays matching reads, and empty
 * weapon or shield arrays accept any roll.
 */
using System;

namespace BetterSummon.Features;

/// <summary>Une variante proposée pour un bâton.</summary>
public sealed class Variant
{
    public VariantKind Kind;
    public string Prefab = "";
    public string Label = "";
    public string? IconItem;
    public int[] WeaponIndices = Array.Empty<int>();
    public int[] ShieldIndices = Array.Empty<int>();
    public int[] SetIndices = Array.Empty<int>();
}
