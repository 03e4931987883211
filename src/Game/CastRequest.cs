using UnityEngine;

namespace BetterSummon.Game;

/// <summary>
/// Une sélection au radial peut demander une incantation : la demande vaut
/// deux secondes et ne part pas tant que le radial est ouvert.
/// </summary>
internal static class CastRequest
{
    private static float _until;      // fin de l'armement

    public static void Arm() => _until = Time.time + 2f;

    /// <summary>Vrai une seule fois si une incantation demandée est encore valable.</summary>
    public static bool Take()
    {
        // 0 means unarmed. A request made while the radial is open waits for it to close, within
        // the two seconds.
        if (_until <= 0f || Hud.InRadial()) return false;

        // An expired request is cleared, so a late close does not cast.
        if (Time.time > _until) { _until = 0f; return false; }

        _until = 0f;
        return true;
    }
}
