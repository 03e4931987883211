namespace BetterSummon.Features;

/// <summary>Décisions de la boucle de garde, sans accès au jeu.</summary>
public enum GuardStep
{
    None,       // rien à faire
    /// <summary>
    /// Reanchor only under leash minus margin. Example: leash 20, margin 2 reanchors at 18 or less,
    /// resumes above 20, and nothing happens between.
    /// </summary>
    Reanchor,   // il suit et se trouve assez près : on le réancre
    Resume      // il ne suit pas et s'est trop éloigné : il reprend
}

public static class GuardLogic
{
    /// <summary>
    /// Que doit-on faire pour ce compagnon ?
    ///
    /// Les deux seuils différents (reprendre au-delà de <paramref name="leashDistance"/>,
    /// réancrer en dessous de <paramref name="leashDistance"/> moins la marge) font une
    /// hystérésis : un compagnon à la frontière exacte ne change pas d'état d'une image à l'autre.
    /// </summary>
    /// <param name="following">true si le compagnon suit déjà son maître.</param>
    /// <param name="selfToMaster">Distance du compagnon à SON maître.</param>
    /// <param name="leashDistance">Distance au-delà de laquelle la garde s'arrête d'elle-même.</param>
    /// <param name="stopMargin">Marge interne, pour ne pas osciller à la frontière exacte.</param>
    public static GuardStep Decide(bool following, float selfToMaster, float leashDistance, float stopMargin)
    {
        if (!following)
        {
            // A non-following companion only resumes when strictly beyond the leash; exactly at
            // the leash it stays.
            return selfToMaster > leashDistance ? GuardStep.Resume : GuardStep.None;
        }

        return selfToMaster <= leashDistance - stopMargin ? GuardStep.Reanchor : GuardStep.None;
    }

    /// <summary>
    /// Any value other than Passive becomes Passive.
    /// </summary>
    public static Posture Toggle(Posture p) => p == Posture.Passive ? Posture.Aggressive : Posture.Passive;

    /// <summary>
    /// Any value other than Follow becomes Follow.
    /// </summary>
    public static FollowMode Toggle(FollowMode m) => m == FollowMode.Follow ? FollowMode.Guard : FollowMode.Follow;

    public static string Label(Posture p) => p == Posture.Passive ? "Passive" : "Agressive";

    public static string Label(FollowMode m) => m == FollowMode.Follow ? "Suivre" : "Garder";
}
