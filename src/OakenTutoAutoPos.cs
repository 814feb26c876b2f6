/*
 * Pins this highlight rect over one of two UI targets every frame and moves the hand pointer to a
 * fixed offset matching that target. Start picks the first target while saved "WheelSpinTutorial"
 * progress is 0, and the second otherwise; ChangeTarget toggles between them.
 */
using UnityEngine;

public class OakenTutoAutoPos : MonoBehaviour
{
    public RectTransform target1;
    public RectTransform target2;
    public RectTransform hand;

    private RectTransform _canvas;
    private RectTransform _rectTransform;
    private Camera mainCamera;
    private Vector2 tmpV2;
    private RectTransform target;

    private void Start()
    {
        _canvas = (RectTransform) GetComponentInParent<Canvas>().transform;
        _rectTransform = GetComponent<RectTransform>();
        mainCamera = Camera.main;
        tmpV2 = Vector2.zero;
        if (Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelSpinTutorial", 0) == 0)
        {
            target = target1;
            hand.anchoredPosition = new Vector3(11.1f, -138.9f, 0f);
        }
        else
        {
            target = target2;
            hand.anchoredPosition = new Vector3(-33.8f, -204.3f, 0f);
        }
    }

    private void Update()
    {
        tmpV2.x = _canvas.rect.width;
        tmpV2.y = _canvas.rect.height;
        // Viewport coordinates run from 0 to 1, so scaling by canvas size gives canvas units; for
        // example, viewport (0.5, 0.25) on an 800x600 canvas becomes (400, 150).
        _rectTransform.anchoredPosition = Vector2.Scale(mainCamera.WorldToViewportPoint(target.position), tmpV2);
        // tmpV2 is reused here to copy the target's size, so the highlight matches it.
        tmpV2.x = target.rect.width;
        tmpV2.y = target.rect.height;
        _rectTransform.sizeDelta = tmpV2;
    }

    public void ChangeTarget()
    {
        // Any target other than target1 switches back to target1.
        if (target == target1)
        {
            target = target2;
            hand.anchoredPosition = new Vector3(-33.8f, -204.3f, 0f);
        }
        else
        {
            target = target1;
            hand.anchoredPosition = new Vector3(11.1f, -138.9f, 0f);
        }
    }
}
