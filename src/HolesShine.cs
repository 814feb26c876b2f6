/*
 * Holds six shine sprite renderers and their inverted counterparts. At start it moves itself when
 * the selected level's branch is above 0. SetSummerShines swaps in the six summer sprites and
 * clears the inverted ones.
 */
using UnityEngine;

public class HolesShine : UnityEngine.MonoBehaviour
{
    public SpriteRenderer shine1;
    public SpriteRenderer shine2;
    public SpriteRenderer shine3;
    public SpriteRenderer shine4;
    public SpriteRenderer shine5;
    public SpriteRenderer shine6;
    public SpriteRenderer shine1_Inv;
    public SpriteRenderer shine2_Inv;
    public SpriteRenderer shine3_Inv;
    public SpriteRenderer shine4_Inv;
    public SpriteRenderer shine5_Inv;
    public SpriteRenderer shine6_Inv;

    public Sprite shine1_summer;
    public Sprite shine2_summer;
    public Sprite shine3_summer;
    public Sprite shine4_summer;
    public Sprite shine5_summer;
    public Sprite shine6_summer;

    void Start()
    {
        if (Level.Instance.GetSelectedLevelBranch() > 0)
        {
            // The offset replaces the local position rather than adding to it, so any position set
            // beforehand is overwritten.
            Vector3 off = new Vector3(-0.03f, -0.07f, 0);
            transform.localPosition = off;
        }
    }

    public void SetSummerShines()
    {
        shine1.sprite = shine1_summer;
        shine2.sprite = shine2_summer;
        shine3.sprite = shine3_summer;
        shine4.sprite = shine4_summer;
        shine5.sprite = shine5_summer;
        shine6.sprite = shine6_summer;
        // A null sprite makes these renderers draw nothing, so only the summer versions remain
        // visible.
        shine1_Inv.sprite = null;
        shine2_Inv.sprite = null;
        shine3_Inv.sprite = null;
        shine4_Inv.sprite = null;
        shine5_Inv.sprite = null;
        shine6_Inv.sprite = null;
    }
}
