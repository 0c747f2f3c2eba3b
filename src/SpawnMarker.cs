/*
 * Tints a spawn marker's two images with a player color and shows the player name.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpawnMarker : MonoBehaviour {

    [SerializeField]
    private Image mainImage;

    [SerializeField]
    private Image darkImage;

    [SerializeField]
    private Text nameText;

    public void Colorize(Color color, string playerName) {
        // Keeps each image's own alpha. The dark image uses 60% of each channel, so (1, 0.5, 0)
        // becomes (0.6, 0.3, 0).
        mainImage.color = new Color(color.r, color.g, color.b, mainImage.color.a);
        darkImage.color = new Color(color.r * .6f, color.g * .6f, color.b * .6f, darkImage.color.a);

        nameText.text = playerName;

    }

}
