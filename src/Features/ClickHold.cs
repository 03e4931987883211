namespace BetterSummon.Features;

/// <summary>
/// Un clic court lance un éclair. Un clic long affiche la roue. Un clic court avec
/// modificateur lance avec la variante suivante.
/// </summary>
public sealed class ClickHold
{
    public enum Action { None, Cast, CastNext, OpenWheel }

    private bool _held;
    private float _pressedAt;
    private bool _wheelOpened;

    public bool IsHolding => _held;

    /// <summary>
    /// Appelé chaque image avec le bouton de tir. Retourne l'action à exécuter.
    /// <paramref name="pressed"/> = bouton enfoncé ; <paramref name="modifier"/> = modificateur
    /// tenu au moment du clic court ; <paramref name="now"/> = temps courant (secondes).
    /// </summary>
    public Action Update(bool pressed, bool modifier, float now, float holdSeconds)
    {
        // A press edge only records the time; the action is decided while holding or on release.
        if (pressed && !_held)
        {
            _held = true;
            _pressedAt = now;
            _wheelOpened = false;
            return Action.None; // rien tant qu'on ne sait pas ce que c'est
        }

        if (pressed && _held)
        {
            // The wheel opens once per press, when the hold reaches holdSeconds.
            if (!_wheelOpened && now - _pressedAt >= holdSeconds)
            {
                _wheelOpened = true;
                return Action.OpenWheel;
            }

            return Action.None;
        }

        if (!pressed && _held)
        {
            _held = false;
            if (_wheelOpened)
            {
                // Releasing after the wheel opened casts nothing.
                return Action.None; // la roue a consommé le geste
            }

            // The modifier is read at release time, not at press time.
            return modifier ? Action.CastNext : Action.Cast;
        }

        return Action.None;
    }

    /// <summary>Remet l'état à zéro (équipement changé, déconnexion…).</summary>
    public void Reset()
    {
        // _pressedAt is left as is; the next press overwrites it.
        _held = false;
        _wheelOpened = false;
    }
}
