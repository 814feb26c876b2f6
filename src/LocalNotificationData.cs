/*
 * Holds one local notification's settings as plain serializable fields.
 */
using System;
using UnityEngine;

[Serializable]
public class LocalNotificationData
{
    public LocalNotificationType Type;
    public string Id;
    public string Title;
    public string Message;
    public string Image;
    public string Sound;
    public bool Vibration;
    public float Delay;
}
