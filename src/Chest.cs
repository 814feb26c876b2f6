/*
 * Unity component with a snowgies flag and an empty, overridable appearance hook.
 */
using UnityEngine;

public class Chest : MonoBehaviour
{
    public bool enableSnowgies;

    public virtual void DoChestSnowgiesAppear()
    {
    }
}
