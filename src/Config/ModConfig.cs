/*
 * Binds each of the mod's settings to the BepInEx configuration file in the constructor, taking
 * the file's value for a key when one is set and the default otherwise. The rest of the mod then
 * reads the entries' Value, as the example host does with HoldSeconds and NextVariantButton
 * through Plugin.Cfg.
 */
using BepInEx.Configuration;

namespace BetterSummon.Config;

/// <summary>
/// Réglages du mod, lus une fois au chargement depuis le fichier de configuration de BepInEx.
/// </summary>
internal sealed class ModConfig
{
    public readonly ConfigEntry<bool> Enabled;
    public readonly ConfigEntry<bool> Formation;
    public readonly ConfigEntry<bool> Debug;
    public readonly ConfigEntry<bool> LogCatalog;
    public readonly ConfigEntry<bool> CastOnSelect;
    public readonly ConfigEntry<float> FormationRadius;
    public readonly ConfigEntry<float> FormationSpacing;
    /// <summary>
    /// The host holds the attack for this many seconds plus one frame to open the radial.
    /// </summary>
    public readonly ConfigEntry<float> HoldSeconds;
    public readonly ConfigEntry<float> GuardLeashDistance;
    public readonly ConfigEntry<float> GuardStopMargin;
    /// <summary>
    /// A ZInput button name; the host adds it to ZInput.m_held for the length of one click.
    /// </summary>
    public readonly ConfigEntry<string> NextVariantButton;

    /// <summary>
    /// Bind looks a saved value up by key alone, so keys must stay unique across the sections. A
    /// value that doesn't convert to the entry's type makes Convert.ChangeType throw here.
    /// </summary>
    public ModConfig(ConfigFile config)
    {
        Enabled = config.Bind("Général", "Enabled", true, "Active le mod.");
        Debug = config.Bind("Général", "Debug", false, "Journal détaillé.");
        LogCatalog = config.Bind("Général", "LogCatalog", true,
                                 "Écrit au journal le catalogue des bâtons d'invocation.");

        Formation = config.Bind("Formation", "Formation", true,
                                "Les invocations suivent en arc derrière le joueur.");
        FormationRadius = config.Bind("Formation", "FormationRadius", 2f,
                                      "Distance au joueur, en mètres, en plus du rayon de la créature.");
        FormationSpacing = config.Bind("Formation", "FormationSpacing", 1.5f,
                                       "Écart minimal entre deux voisins, en mètres.");

        HoldSeconds = config.Bind("Bâton", "HoldSeconds", 0.4f,
                                  "Durée d'appui, en secondes, qui ouvre le radial.");
        NextVariantButton = config.Bind("Bâton", "NextVariantButton", "AltPlace",
                                        "Bouton (ZInput) tenu au clic pour lancer la variante suivante.");
        CastOnSelect = config.Bind("Bâton", "CastOnSelect", true,
                                   "Choisir une variante au radial lance aussitôt une invocation.");

        GuardLeashDistance = config.Bind("Garde", "GuardLeashDistance", 20f,
                                         "Au-delà de cette distance au maître, le gardien le rejoint.");
        GuardStopMargin = config.Bind("Garde", "GuardStopMargin", 2f,
                                      "Le gardien se réancre à la laisse moins cette marge.");
    }
}
