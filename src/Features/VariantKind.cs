namespace BetterSummon.Features;

/// <summary>Ce qu'une variante fait changer à l'invocation.</summary>
public enum VariantKind
{
    /// <summary>Une autre créature, parmi celles que le bâton déclare.</summary>
    Prefab,
    /// <summary>Un set d'équipement de la créature (m_randomSets).</summary>
    Set,
    /// <summary>Une arme et un bouclier parmi ses tirages aléatoires.</summary>
    Equipment
}
