using UnityEngine;

namespace BetterSummon.Game;

/// <summary>
/// Icônes tirées des objets du jeu.
/// </summary>
internal static class Icons
{
    /// <summary>
    /// L'icône d'un item par son nom de prefab — chaque variante a la sienne.
    /// <c>null</c> si l'objet ou sa fiche est inconnu.
    /// </summary>
    public static Sprite Item(string prefabName)
    {
        // Returns null before ObjectDB exists, for example in the main menu.
        if (string.IsNullOrEmpty(prefabName) || ObjectDB.instance == null) return null;

        var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
        var drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
        return drop != null ? drop.m_itemData.GetIcon() : null;
    }
}
