/*
 * Each frame renders the parent canvas through this object's camera into a 512x512 texture used by
 * a RawImage's blur material, whose strength follows how far the rotator turned.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RadialBlur : MonoBehaviour
{
    public Transform rotator;
    public Material material;

    Quaternion lastRotation;
    public float maxSpeed;
    public float amount;

    RenderTexture renderTex;

    Camera cam;

    Canvas uiCanvas;

    void Start()
    {
        // Copies the material so that setting blur values leaves the shared asset unchanged;
        // OnDestroy frees the copy.
        material = Instantiate<Material>(material);
        GetComponentInChildren<RawImage>().material = material;

        renderTex = new RenderTexture(512, 512, 0);

        uiCanvas = GetComponentInParent<Canvas>();
        cam = gameObject.GetComponent<Camera>();

        cam.targetTexture = renderTex;

        // Wider screens, with aspect 1.7 or above, get a larger view.
        cam.orthographicSize = Camera.main.aspect >= 1.7f ? 1.75f : 1.45f;
        cam.aspect = 1;

        cam.enabled = false;

        material.SetTexture("_RenderTexture", renderTex);

        lastRotation = rotator.localRotation;


    }

    void OnEnable()
    {
        StartCoroutine(EnableAfterFrame());
    }

    IEnumerator EnableAfterFrame()
    {
        yield return new WaitForEndOfFrame();
        GetComponent<RawImage>().enabled = true;
    }

    void OnDisable()
    {
        GetComponent<RawImage>().enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Example: 10 degrees turned, amount 3 and deltaTime 0.02 give 0.6, capped at maxSpeed.
        material.SetFloat("_Blur", Mathf.Min(Quaternion.Angle(rotator.localRotation, lastRotation) * amount * Time.deltaTime, maxSpeed));

        
        lastRotation = rotator.localRotation;
        // The canvas points at this camera only for the manual render, then goes back to the main
        // camera.
        uiCanvas.worldCamera = cam;
        cam.Render();
        uiCanvas.worldCamera = Camera.main;
    }

    void OnDestroy()
    {
        if (renderTex != null)
        {
            cam.targetTexture = null;
            renderTex.Release();
            Destroy(renderTex);
            Destroy(material);
        }
        Destroy(cam.gameObject);
    }


}
