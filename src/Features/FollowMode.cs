namespace BetterSummon.Features;

/// <summary>
/// Ordre donné aux invocations. Un réglage absent se lit 0 : Follow, le comportement du jeu.
/// </summary>
public enum FollowMode
{
    Follow,
    Guard
}
