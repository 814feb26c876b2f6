using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Only iOS and Android are targeted; other platforms have no value here.
/// </summary>
public enum Platform
{
    iOS,
    Android
}
