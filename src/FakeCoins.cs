/*
 * Copies original's text into fake every frame while both are assigned.
 */
using UnityEngine;
using TMPro;

public class FakeCoins : MonoBehaviour
{
    public TextMeshProUGUI original;
    public TextMeshProUGUI fake;

    void Update()
    {
        if (original != null && fake != null)
            fake.text = original.text;
    }
}
