using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Selecting the power-up spawns a draggable bomb after showBombDelay and dims the screen around
/// it. It counts as used when "BombExploded" arrives while active.
/// </summary>
public class SunBlastPowerUpButton : PowerUpButton {

    public float showBombDelay = 1.2f;
    public Vector2 maskSize = new Vector2(0.8f, 0.8f);

    public float opacityToAlpha = 0.6f;

    public GameObject draggableBombPrefab;
    public Transform bombSpawnPoint;

    public MaskedBackground maskedBackground;

    public GameObject particles;

    private DraggableBomb bombSpawned;

    public float opacityFromAlpha;

    private int bombTutorialCounter;

    protected override void Start () {
        base.Start();
        Messenger.AddListener("BombExploded", OnBombExploded);
        float draggableBombScalingFactor = draggableBombPrefab.GetComponent<CircleCollider2D>().radius / 1.8f;
        // LerpUnclamped from zero is a multiply by the collider radius over 1.8. Radius 0.9 turns
        // a 0.8 mask into 0.4. This runs once, in Start.
        maskSize = Vector2.LerpUnclamped(Vector3.zero, maskSize, draggableBombScalingFactor);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        Messenger.RemoveListener("BombExploded", OnBombExploded);
    }

    protected override void PowerUpSelected() {

        base.PowerUpSelected();

        if (IsAvailable) {
            Instantiate(particles);
            Messenger.Broadcast("CannonLoseFocus", true);
            ScaleUp();
            Invoke("ShowBomb", showBombDelay);
            // Cannot be deactivated during the delay. ShowBomb sets it back to true once the bomb
            // exists.
            deactivable = false;
        }
    }

    private void ShowBomb() {
        GameObject bombRef = Instantiate(draggableBombPrefab) as GameObject;
        bombRef.transform.position = bombSpawnPoint.position;
        bombSpawned = bombRef.GetComponent<DraggableBomb>();
        bombSpawned.maskedBackground = maskedBackground;

        Tutorials tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
        bombTutorialCounter++;
        // On the SUN_BLAST tutorial level, only the first bomb this button spawns cannot explode.
        if ( tutorial == Tutorials.SUN_BLAST && bombTutorialCounter == 1)
        {
            bombSpawned.enableExplode = false;
        }

        Messenger.Broadcast("BombAdded", bombRef);
        maskedBackground.SetConfiguration(bombRef.transform.position, MaskedBackground.MaskShape.CIRCLE, maskSize, true, true);
        StartCoroutine(AnimateOpacity(opacityFromAlpha, opacityToAlpha, 0.5f));
        deactivable = true;
    }

    protected override void Deactivate() {
        base.Deactivate();
        if (bombSpawned != null)
            bombSpawned.Deactivate();
        Messenger.Broadcast("CannonLoseFocus", false);
        maskedBackground.gameObject.SetActive(false);
        ScaleDown();
    }

    public void Explode() {
        Debug.LogError("EXPLODE!!");
    }

    private void OnBombExploded() {
        if (active)
            OnPowerUpUsed(powerUpType);
    }

    IEnumerator AnimateOpacity(float fromAlpha, float toAlpha, float animationTime) {
        float elapsedTime = 0f;

        Color startColor = maskedBackground.BackgroundColor;
        // Alpha is set before the background is activated, so it never appears with an old alpha.
        startColor.a = fromAlpha;
        maskedBackground.BackgroundColor = startColor;

        maskedBackground.gameObject.SetActive(true);

        while (elapsedTime < animationTime)
        {
            yield return null;
            Color color = maskedBackground.BackgroundColor;
            color.a = Mathf.Lerp(fromAlpha, toAlpha, elapsedTime / animationTime);
            maskedBackground.BackgroundColor = color;
            elapsedTime += Time.deltaTime;
        }
    }
}
