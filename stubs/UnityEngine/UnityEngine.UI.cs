// Stand-in for Unity's UI image (not served): it only holds the sprite it would draw.
namespace UnityEngine.UI;

public class Image : MonoBehaviour
{
    public Sprite sprite;
}
