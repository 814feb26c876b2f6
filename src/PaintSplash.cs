/*
 * A paint splash that grows from zero scale to its saved local scale times max(minSizeFactor,
 * power). When Die is called, it fades its tint alpha to zero and then destroys itself. Power must
 * be set before Start, because it picks both the sprite and the growth speed. At or below
 * slowThreshold, the splash uses slowSprite and the slower growth factor. SetId builds a maskable
 * mesh from the current sprite, and SetColor tints it with PaintBucket's palette.
 */
using System.Collections;
using UnityEngine;

public class PaintSplash : MonoBehaviour {

    [HideInInspector]
    public float power;
    public Sprite slowSprite;
    public SpriteMeshRenderer spriteMeshRenderer;
    public float minSizeFactor = 0.8f;
    public float slowThreshold = 0.75f;
    public float slowGrowthDurationFactor = 0.35f;
    public float fastGrowthDurationFactor = 0.2f;
    public float maxDuration = 0.5f;

    Vector3 _scale;

    void Start() {
        spriteMeshRenderer.sprite = power > slowThreshold ? spriteMeshRenderer.sprite : slowSprite;
        _scale = transform.localScale;
        transform.localScale = Vector3.zero;
        // Duration is the factor divided by power, capped at maxDuration. For example, power 1
        // gives 0.2 s, and power 0.5 gives 0.7 s, capped to 0.5. Power 0 divides to infinity, and
        // the cap turns that into 0.5.
        StartCoroutine(AppearCoroutine(power > slowThreshold ? fastGrowthDurationFactor / power : slowGrowthDurationFactor / power));
    }

    public void SetId(int id) {
        GetComponent<MeshFilter>().mesh = CanvasObject.GenerateMaskableMesh(SpriteMeshRenderer.GetSpriteMesh(spriteMeshRenderer.sprite, false), id);
    }

    public void SetColor(PaintColor color) {
        spriteMeshRenderer.tint = PaintBucket.GetTintColor(color);
    }

    public void Die(float duration) {
        StartCoroutine(DissapearCoroutine(duration));
    }

    IEnumerator AppearCoroutine(float duration) {
        duration = Mathf.Min(maxDuration, duration);
        float t = 0;
        float scaleFactor = Mathf.Max(minSizeFactor, power);
        while (t < duration) {
            transform.localScale = Vector3.Lerp(Vector3.zero, _scale * scaleFactor, t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact final scale, since the loop ends on a frame before t reaches
        // duration.
        transform.localScale = _scale * scaleFactor;
    }

    IEnumerator DissapearCoroutine(float duration) {
        float t = 0;
        while (t < duration) {
            spriteMeshRenderer.tint = new Color(spriteMeshRenderer.tint.r, spriteMeshRenderer.tint.g, spriteMeshRenderer.tint.b, 1 - t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        // Called once the alpha has faded over the full duration.
        Destroy(gameObject);
    }
}
