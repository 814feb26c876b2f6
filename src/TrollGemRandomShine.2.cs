using UnityEngine;
using System.Collections;

public class TrollGemRandomShine : MonoBehaviour {

    private Renderer myRenderer;
    public float frequency = 0.1f;
    public float duration = 0.6f;

    void Start () {
        myRenderer = GetComponent<Renderer>();

        // Own material copy, so shining affects only this gem.
        myRenderer.material = new Material(myRenderer.sharedMaterial);
        
        // A random start delay staggers gems. Each check, once a second, shines with chance
        // frequency, so 0.1 averages one shine per 10 s.
        InvokeRepeating("TryShine", Random.value, 1.0f);
    }

    void TryShine()
    {
        if (gameObject.activeInHierarchy && Random.value < frequency)
        {
            StopAllCoroutines();
            StartCoroutine(Shine());
        }
    }

    IEnumerator Shine()
    {
        float t = 0;

        while (t < 1)
        {
            myRenderer.material.SetFloat("_shineOffset", Mathf.Lerp(0.0f, 10.0f, t));
            t += Time.deltaTime / duration;
            yield return null;
        }
    }
}
