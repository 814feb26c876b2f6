/*
 * At start, shows the hand and hides the cursor, for the UI Image pair and the SpriteRenderer
 * pair, each only when both members are assigned; an unset hand image gets a default sprite from
 * Resources.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandOrCursorTutorials : UnityEngine.MonoBehaviour
{
    public SpriteRenderer hand, cursor;
    public Image handImage, cursorImage;

    void Start()
    {
        if (handImage != null && cursorImage != null)
        {
            if (handImage.sprite == null)
            {
                handImage.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Hand_tutorial");
            }
            handImage.enabled = true;
            cursorImage.enabled = false;
        }
        if (hand != null && cursor != null)
        {
            hand.enabled = true;
            cursor.enabled = false;
        }
    }
}
