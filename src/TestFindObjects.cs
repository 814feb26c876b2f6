using UnityEngine;

public class TestFindObjects : MonoBehaviour
{
    public void Search()
    {
        // The result includes loaded sprite assets, not only those used in the open scenes.
        Sprite[] sprites = Resources.FindObjectsOfTypeAll<Sprite>();
        for (int i = 0, iLen = sprites.Length; i < iLen; i++)
        {
            Debug.Log(sprites[i].ToString() + " " + sprites[i].GetHashCode() + " " + sprites[i].GetInstanceID());
        }
    }
}
