using System;

namespace BetterSummon.Features;

/// <summary>
/// Calcul pur de la position pour chaque compagnon. Sans accès au monde du jeu.
/// </summary>
public static class Formation
{
    /// <summary>
    /// Décalage de chaque créature par rapport au joueur, dans le repère horizontal du joueur,
    /// à distance <paramref name="radius"/>, espacées le long de l'arc d'au moins
    /// <paramref name="spacing"/> mètres. Répartition centrée et symétrique autour du dos du joueur.
    ///
    /// <paramref name="index"/> est la rangée dans la liste des invocations vivantes.
    ///   x : du côté du joueur lui-même (vers le flanc), y : behind-offset (vers le dos)
    /// </summary>
    public static (float SideOffset, float BehindOffset) SlotOffset(int index, int count, float radius,
                                                                    float spacing)
    {
        // Invalid input places the companion straight behind at the radius.
        if (count <= 0 || index < 0 || index >= count)
        {
            return (0f, -radius);
        }

        // Espacement angulaire pour que deux créatures voisines soient au moins à `spacing` m
        // l'une de l'autre (corde = 2·R·sin(α/2)).
        var alpha = 2.0 * Math.Asin(Math.Min(1.0, spacing / (2.0 * radius)));

        // Trois quarts de cercle au plus : derrière, en panache — pas une ronde complète tout
        // autour du joueur.
        var arc = alpha * (count - 1);
        // π = derrière. Si l'arc dépasse 270°, on ramène l'espacement : l'arc entier est
        // 3π/2 (= 270°) — au-delà, le panache revient sur lui-même.
        var angleStep = alpha;
        // Beyond 270° the step shrinks so the whole arc is exactly 3π/2, and neighbours may sit
        // closer than spacing.
        if (arc > 1.5 * Math.PI)
        {
            angleStep = (1.5 * Math.PI) / Math.Max(1, count - 1);
        }

        // Slots are centered on π. Example: count 3 gives offsets −1, 0, 1 steps around the back.
        var angle = Math.PI + (index - (count - 1) / 2.0) * angleStep;

        // At angle π sin is zero and cos is −1, so the center slot sits at −radius on the behind
        // axis.
        var side = (float)(Math.Sin(angle) * radius);  // + vers sa "droite"
        var behind = (float)(Math.Cos(angle) * radius);
        return (side, behind);
    }

    /// <summary>Position monde du compagnon, pour une position joueur et un regard horizontaux.</summary>
    public static (float X, float Z) WorldSlot(float playerX, float playerZ, float headingX, float headingZ,
                                               int index, int count, float radius, float spacing)
    {
        var (nx, nz) = Normalize(headingX, headingZ);
        var (side, behind) = SlotOffset(index, count, radius, spacing);

        // Le joueur fait face à (nx, nz) ; sa droite horizontale est la perpendiculaire.
        var x = playerX + side * nz + behind * nx;
        // Side is projected on (nz, −nx) and behind on the heading; with a negative behind value
        // the slot lands opposite the facing.
        var z = playerZ - side * nx + behind * nz;
        return (x, z);
    }

    /// <summary>Ramène un vecteur horizontal à la longueur 1 (ou vers l'avant s'il est nul).</summary>
    public static (float X, float Z) Normalize(float x, float z)
    {
        var len = (float)Math.Sqrt(x * x + z * z);
        // Near-zero headings default to (0, 1) to avoid dividing by zero.
        return len < 0.0001f ? (0, 1) : (x / len, z / len);
    }
}
