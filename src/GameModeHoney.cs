using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collect-honey goal. Bees from HoneyComb children spread honey onto selected pieces, and the
/// level is won when collectedHoneys reaches the target read from the level's extra field.
/// </summary>
public class GameModeHoney : GameMode
{
    private int collectedHoneys;

    private int totalHoneys;
    private int totalBees;

    private int honeyByBee;
    private int honeySpreaded;
    private int beesCounter;

    private List<CollisionableObject> collisionableObjects;
    private List<HoneyCandidate> honeyCandidates;
    private List<CollisionableObject> alreadySelected;

    private int finishedBeesFlights;
    private int totalWeight;
    private HoneyComb[] honeyCombs;

    private HoneyComb lastHoneyCombHit;

    public override void Init()
    {
        Messenger.AddListener<HoneyComb, GameObject, int, SplineBase>("HoneyCombHit", OnHoneyCombHit);
        Messenger.AddListener<GameObject, Ball>("HoneyCollected", OnHoneyCollected);

        Messenger.AddListener<CollisionableObject, CollisionableObject>("ObjectConverted", ObjectConverted);
        Messenger.AddListener<CollisionableObject>("ObjectCreated", ObjectCreated);

        // extra must hold the honey target as an integer. A parse failure leaves totalHoneys at 0
        // and only logs an error.
        int.TryParse(Level.Instance.SelectedLevel.extra, out totalHoneys);
        if (totalHoneys <= 0)
        {
            Debug.LogError("Especificar en el campo extra el número objectivo de mieles a recoger");
        }

        UpdateGoal();

        CollisionableObject[] tempColObjects = GameController.instance.colObjects.ToArray();

        int temp;
        // Swaps each slot in the first half with a random slot at or after it. The resulting order
        // decides which piece the wrap-around scans in SelectRandomTarget reach first.
        for (int i = 0, Length = tempColObjects.Length / 2; i < Length; i++)
        {
            temp = UnityEngine.Random.Range(i, tempColObjects.Length);
            CollisionableObject tempColObj = tempColObjects[i];
            tempColObjects[i] = tempColObjects[temp];
            tempColObjects[temp] = tempColObj;
        }

        collisionableObjects = new List<CollisionableObject>();
        for (int i = 0, Length = tempColObjects.Length; i < Length; i++)
        {
            if (tempColObjects[i] == null)
            {
                continue;
            }

            // The empty branch keeps NoScoreUnbreakableObject as a target while every other
            // UnbreakableObject is skipped. Reordering these checks changes which pieces can get
            // honey.
            if (tempColObjects[i] is NoScoreUnbreakableObject)
            {

            }
            else
            if (tempColObjects[i] is UnbreakableObject)
            {
                continue;
            }
            
            collisionableObjects.Add(tempColObjects[i]);
        }

        honeyCombs = GetComponentsInChildren<HoneyComb>();

        if (honeyCombs.Length == 0)
        {
            Debug.LogError("No hay panales de miel en un nivel de abejas");
        }
        else
        {
            totalBees = 0;
            for (int i = 0; i < honeyCombs.Length; i++)
            {
                honeyCombs[i].Init();
                totalBees += honeyCombs[i].beesNumber;
            }

            // Integer share per bee, with the remainder going to the last bee in OnHoneyCombHit.
            // Example: 10 honeys over 3 bees gives 3 each.
            honeyByBee = totalHoneys / totalBees;
        }

        honeyCandidates = new List<HoneyCandidate>();
        honeyCandidates.AddRange(GetComponentsInChildren<HoneyCandidate>());

        // Iterates backwards so RemoveAt does not shift candidates not yet visited. A zero-weight
        // candidate could never win a weighted pick.
        for (int i = honeyCandidates.Count - 1; i >= 0; i--)
        {
            if (honeyCandidates[i].Weight == 0)
            {
                Destroy(honeyCandidates[i]);
                honeyCandidates.RemoveAt(i);
            }
        }

        alreadySelected = new List<CollisionableObject>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger.RemoveListener<HoneyComb, GameObject, int, SplineBase>("HoneyCombHit", OnHoneyCombHit);
        Messenger.RemoveListener<GameObject, Ball>("HoneyCollected", OnHoneyCollected);

        Messenger.RemoveListener<CollisionableObject, CollisionableObject>("ObjectConverted", ObjectConverted);
        Messenger.RemoveListener<CollisionableObject>("ObjectCreated", ObjectCreated);
    }

    public override bool CanWinInOneMove()
    {
        // True with two or fewer honeys left.
        return GetRemainingGoals() <= 2;
    }

    public override int GetRemainingGoals()
    {
        return totalHoneys - collectedHoneys;
    }

    public override string GetGoalName()
    {
        return "CollectHoney";
    }

    public override float GetRemainingGoalsPercentage()
    {
        // Example: 3 of 8 collected gives 38 after rounding, so 62 is returned. Clamp01 keeps
        // over-collection at 0.
        return 100 - Mathf.Round(Mathf.Clamp01((float)collectedHoneys / totalHoneys)*100);
    }

    public override void UpdateGoal()
    {
        gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, collectedHoneys, totalHoneys, -1, -1, -1, -1, -1, -1);

        RemainingGoalsUpdated(GetRemainingGoals());
    }

    /// <summary>
    /// Keeps list positions and selection state when a piece is replaced by another, so the new
    /// piece stays a target, stays reserved and keeps the candidate slot.
    /// </summary>
    public override void ObjectConverted(CollisionableObject oldCol, CollisionableObject newCol)
    {
        if (oldCol == null || newCol == null)
        {
            return;
        }

        if (collisionableObjects.Contains(oldCol))
        {
            collisionableObjects[collisionableObjects.IndexOf(oldCol)] = newCol;
        }

        if (alreadySelected.Contains(oldCol))
        {
            alreadySelected[alreadySelected.IndexOf(oldCol)] = newCol;
        }

        HoneyCandidate oldCandidate = oldCol.GetComponent<HoneyCandidate>();
        HoneyCandidate newCandidate = newCol.GetComponent<HoneyCandidate>();

        if (oldCandidate != null && newCandidate != null)
        {
            if (honeyCandidates.Contains(oldCandidate))
            {
                honeyCandidates[honeyCandidates.IndexOf(oldCandidate)] = newCandidate;
            }
        }
    }

    public override void ObjectCreated(CollisionableObject newCol)
    {
        if (newCol == null)
        {
            return;
        }

        collisionableObjects.Add(newCol);

        HoneyCandidate newCandidate = newCol.GetComponent<HoneyCandidate>();
        if (newCandidate != null)
        {
            honeyCandidates.Add(newCandidate);
        }
    }

    private void OnHoneyCombHit(HoneyComb honeyComb, GameObject bee, int customHoneyByBee, SplineBase splineBase)
    {
        beesCounter++;

        lastHoneyCombHit = honeyComb;

        // The last expected bee takes whatever honey has not been spread yet. Example: with a
        // target of 10 and 6 spread before the third of 3 bees, that bee carries 4.
        if (beesCounter == totalBees)
        {
            honeyByBee = totalHoneys - honeySpreaded;
        }

        // A positive per-comb value overrides the shared per-bee share.
        CollisionableObject[] targets = new CollisionableObject[customHoneyByBee > 0 ? customHoneyByBee : honeyByBee];
        SelectTargets(ref targets);

        bee.GetComponent<Bee>().SpreadHoney(targets, splineBase);
    }

    /// <summary>
    /// Fills slots with weighted candidates first, then random pieces. Each pick is reserved in
    /// alreadySelected so no two bees target the same piece. Stops at the first slot nothing can
    /// fill, leaving that slot and the rest null.
    /// </summary>
    private void SelectTargets(ref CollisionableObject[] targets)
    {
        for (int i = 0; i < targets.Length; i++)
        {
            targets[i] = SelectHoneyCandidate();

            if (targets[i] == null)
            {
                targets[i] = SelectRandomTarget();
            }

            if (targets[i] != null)
            {
                alreadySelected.Add(targets[i]);
            }
            else
            {
                break;
            }
        }
    }

    private CollisionableObject SelectHoneyCandidate(float? beePositionX = null)
    {
        CollisionableObject target = null;
        var canidateBuffer = new List<HoneyCandidate>();

        CollisionableObject tempCollisionable = null;

        for (int i = 0; i < honeyCandidates.Count; i++)
        {
            // With a bee position, candidates left of the bee are ignored.
            if (beePositionX != null)
            {
                if (honeyCandidates[i].transform.position.x < beePositionX)
                {
                    continue;
                }
            }

            tempCollisionable = honeyCandidates[i].GetComponent<CollisionableObject>();
            if (honeyCandidates[i].Weight > 0 && tempCollisionable != null && CanBeSelected(tempCollisionable))
            {
                canidateBuffer.Add(honeyCandidates[i]);
            }
        }
        
        if (canidateBuffer.Count > 0)
        {
            var selectedCandidate = canidateBuffer.RandomWeighted(candidate => candidate.Weight);

            // Fallback if the weighted pick yields nothing.
            if (selectedCandidate == null)
            {
                selectedCandidate = canidateBuffer.First();
                Debug.LogError("[GameModeHoney] No candidate was selected. Why?");
            }

            target = selectedCandidate.GetComponent<CollisionableObject>();
        }

        return target;
    }

    public CollisionableObject SelectNewTarget(float beePositionX, CollisionableObject oldtarget)
    {
        CollisionableObject target = null;

        if (oldtarget != null)
        {
            // The old target is released first so it can be picked again.
            alreadySelected.Remove(oldtarget);
        }

        target = SelectHoneyCandidate(beePositionX);

        if (target == null)
        {
            target = SelectRandomTarget(beePositionX);
        }

        if (target != null)
        {
            alreadySelected.Add(target);
        }

        return target;
    }

    public CollisionableObject SelectRandomTarget(float? beePositionX = null)
    {
        CollisionableObject target = null;

        int index = Random.Range(0, collisionableObjects.Count);

        if (beePositionX != null)
        {
            // Wrap-around scan that starts after index and stops on returning to it, so index
            // itself is not checked here. Example: with 5 pieces and index 3 it visits 4, 0, 1, 2.
            // Only pieces at or right of the bee qualify.
            for (int i = (index + 1 < collisionableObjects.Count) ? index + 1 : 0;
                i != index;
                i = (i + 1 < collisionableObjects.Count) ? i + 1 : 0)
            {
                if (CanBeSelected(collisionableObjects[i]))
                {
                    if (beePositionX != null && collisionableObjects[i].transform.position.x >= beePositionX)
                    {
                        target = collisionableObjects[i];
                        break;
                    }
                }
            }
        }

        if (target == null)
        {
            // Position-free fallback. A fresh random index is tried first, then every other piece
            // in wrap-around order. Returns null when no piece can be selected.
            index = Random.Range(0, collisionableObjects.Count);

            if (CanBeSelected(collisionableObjects[index]))
            {
                target = collisionableObjects[index];
            }
            else
            {
                for (int i = (index + 1 < collisionableObjects.Count) ? index + 1 : 0;
                    i != index;
                    i = (i + 1 < collisionableObjects.Count) ? i + 1 : 0)
                {
                    if (CanBeSelected(collisionableObjects[i]))
                    {
                        target = collisionableObjects[i];
                        break;
                    }
                }
            }
        }

        return target;
    }

    /// <summary>
    /// A piece can be picked only once until its honey is collected or its bee retargets.
    /// </summary>
    private bool CanBeSelected(CollisionableObject collisionable)
    {
        return (collisionable != null && collisionable.CanBeCoveredByHoney && !alreadySelected.Contains(collisionable));
    }

    private void OnHoneyCollected(GameObject _gameObject, Ball ball)
    {
        CollisionableObject collisionable = _gameObject.GetComponent<CollisionableObject>();
        if (collisionable != null)
        {
            // Released before the win check so collected pieces are freed even after the level is
            // won.
            alreadySelected.Remove(collisionable);
        }

        if (_gameWon)
        {
            return;
        }

        collectedHoneys++;
        gameController.goals.Remove(_gameObject);
        UpdateGoal();

        if (!gameAlreadyLost && !_gameWon && IsLevelWon())
        {
            _gameWon = true;
            gameController.Win(_gameObject, ball);
        }
    }

    private bool IsLevelWon()
    {
        // Uses <= 0 so collecting beyond the target still counts as a win.
        return totalHoneys - collectedHoneys <= 0;
    }

    public void UpdateGoals(GameObject goal)
    {
        gameController.goals.Add(goal);
    }

    public void IncreaseFinishedBeesFlights()
    {
        finishedBeesFlights++;

        // When every bee has landed and honey is still short, one more bee is spawned from the
        // last hit comb. totalBees grows so beesCounter and finishedBeesFlights keep matching it.
        if (finishedBeesFlights == totalBees)
        {
            CheckLevelNotSolvable();
        }
    }

    private void CheckLevelNotSolvable()
    {
        if (honeySpreaded < totalHoneys)
        {
            lastHoneyCombHit.SpawnNewBee();
            totalBees++;
        }
    }

    public void HoneySpreaded()
    {
        honeySpreaded++;
    }

    public bool HasSpreadedAllHoney
    {
        get
        {
            // Uses equality, so spreading past the target reads as false.
            return honeySpreaded == totalHoneys;
        }
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        GameModeHoneyMemento memento = new GameModeHoneyMemento();
        memento.collectedHoneys = collectedHoneys;
        memento.totalBees = totalBees;
        memento.honeySpreaded = honeySpreaded;
        memento.beesCounter = beesCounter;
        memento.finishedBeesFlights = finishedBeesFlights;
        // Lists are copied so later changes to the live lists do not alter the snapshot.
        // honeyByBee and collisionableObjects are not part of it.
        memento.honeyCandidates = new List<HoneyCandidate>(honeyCandidates.Count);
        memento.honeyCandidates.AddRange(honeyCandidates);
        memento.alreadySelected = new List<CollisionableObject>(alreadySelected.Count);
        memento.alreadySelected.AddRange(alreadySelected);
        memento.beesByHoneyComb = new Dictionary<HoneyComb, List<GameObject>>();
        List<GameObject> temp = null;
        for (int i = 0, Length = honeyCombs.Length; i < Length; i++)
        {
            temp = new List<GameObject>();
            temp.AddRange(honeyCombs[i].bees);
            memento.beesByHoneyComb.Add(honeyCombs[i], temp);
        }
        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        GameModeHoneyMemento mem = memento as GameModeHoneyMemento;

        collectedHoneys = mem.collectedHoneys;
        totalBees = mem.totalBees;
        honeySpreaded = mem.honeySpreaded;
        beesCounter = mem.beesCounter;
        finishedBeesFlights = mem.finishedBeesFlights;
        if (totalBees > 0)
        {
            honeyByBee = totalHoneys / totalBees;
        }
        honeyCandidates.Clear();
        for (int i = 0, Length = mem.honeyCandidates.Count; i < Length; i++)
        {
            honeyCandidates.Add(mem.honeyCandidates[i]);
        }
        alreadySelected.Clear();
        for (int i = 0, Length = mem.alreadySelected.Count; i < Length; i++)
        {
            alreadySelected.Add(mem.alreadySelected[i]);
        }

        // Each comb gets back its saved bee list before ResetBees runs on it.
        foreach (KeyValuePair<HoneyComb, List<GameObject>> keyValuePair in mem.beesByHoneyComb)
        {
            keyValuePair.Key.bees.Clear();
            keyValuePair.Key.bees.AddRange(keyValuePair.Value);
            keyValuePair.Key.ResetBees();
        }

        UpdateGoal();
    }
}
