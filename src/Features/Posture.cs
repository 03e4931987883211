namespace BetterSummon.Features;

/// <summary>
/// Posture des invocations. Un réglage absent se lit 0 : Aggressive, le comportement du jeu.
/// </summary>
public enum Posture
{
    Aggressive,
    Passive
}
