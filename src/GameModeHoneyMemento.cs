using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Undo snapshot for the honey level. The list and dictionary fields start as null.
/// </summary>
public class GameModeHoneyMemento : Memento
{
    public int collectedHoneys = 0;
    public int totalBees = 0;
    public int honeySpreaded = 0;
    public int beesCounter = 0;
    public int finishedBeesFlights = 0;
    public List<HoneyCandidate> honeyCandidates = null;
    public List<CollisionableObject> alreadySelected = null;
    public Dictionary<HoneyComb, List<GameObject>> beesByHoneyComb = null;

}
