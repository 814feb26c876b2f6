using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Being a struct, each copy is independent, so changing a copy leaves the original settings
/// unchanged.
/// </summary>
public struct UndoConfig
{
	public int surfacingTimes;
	public bool afterExtraBalls;
	public bool extraBeforeUndo;
	public string conditions;

	public UndoConfig(int surfacingTimes, bool afterExtraBalls, bool extraBeforeUndo, string conditions)
	{
		this.surfacingTimes = surfacingTimes;
		this.afterExtraBalls = afterExtraBalls;
		this.extraBeforeUndo = extraBeforeUndo;
		this.conditions = conditions;
	}
}
