/*
 * A serializable pairing of a name with an AudioClip, so lists of them can be filled in Unity's
 * Inspector.
 */
using UnityEngine;

[System.Serializable]
public class VOEntry
{
	public string name;
	public AudioClip clip;
}
