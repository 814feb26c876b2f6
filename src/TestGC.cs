using UnityEngine;
using System;

public class TestGC : MonoBehaviour
{
    public void Collect()
    {
        Debug.Log("Collect");
        GC.Collect();
        // Waiting for finalizers means the end log comes after they have run.
        GC.WaitForPendingFinalizers();
        Debug.Log("End Collect");
    }
}
