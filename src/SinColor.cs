/*
 * Makes every Text and Image on this same GameObject (not its children) pulse between two colors
 * over time.
 */
using UnityEngine;
using UnityEngine.UI;

public class SinColor : MonoBehaviour {

    [SerializeField]
    private Color colorA;

    [SerializeField]
    private Color colorB;

    [SerializeField]
    private float speed;


	// Update is called once per frame
	void Update () {
        foreach(Text t in GetComponents<Text>()) {
            // Sine output in [-1, 1] is remapped to [0, 1]. At sin = 0 the color is the midpoint,
            // and one full cycle takes 2π/speed seconds, about 3.14 s when speed is 2.
            t.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed*Time.time) + 1)*0.5f);
        }
        foreach (Image i in GetComponents<Image>()) {
            i.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed * Time.time) + 1) * 0.5f);
        }
    }

    public void ChangeColors(Color a, Color b) {
        colorA = a;
        colorB = b;
    }
}
