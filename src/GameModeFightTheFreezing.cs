using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Snow covers are the goals here. When a ball dies without it or any of its twins having cleared
/// snow, the creature roars and a blizzard covers more tiles.
/// </summary>
public class GameModeFightTheFreezing : GameMode
{
    private int _numCoversDestroyed = 0;
    private int _totalCovers = 0;
    public int tilesToCover;

    private MarshmallowAnimationController _marshmallow = null;
    private bool initialized;
    private int tilesToCoverMultiplier = 1;

    // Used to check who is duplicating snow tiles
    private List<int> ballsInstances = new List<int>();
    // Used to check who was the original source
    private Dictionary<int, int> originalDuplicatedBall = new Dictionary<int, int>();
    // Used to keep track of all the shotsource involved
    private Dictionary<int, List<int>> twinBalls = new Dictionary<int, List<int>>();
    // Used to control insect melting snow tiles
    private Dictionary<GameObject, Ball> meltedSources = new Dictionary<GameObject, Ball>();
    private List<CollisionableObject> initialCovers = new List<CollisionableObject>();

    public override void Init()
    {
        Messenger.AddListener<GameObject, Ball>("SnowCoverDestroyed", OnSnowCoverDestroyed);
        Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);
        Messenger.AddListener<Ball, Ball>("BallDuplicated", OnBallDuplicated);
        Messenger.AddListener<Ball, GameObject>("CoverMelted", OnCoverMelted);

        // Covers already active when loading level (due to level design)
        initialCovers = new List<CollisionableObject>();
        gameController.goals = new List<GameObject>();

        for (int i = 0, count = gameController.colObjects.Count; i < count; i++)
        {
            if (gameController.colObjects[i].IsCovered && gameController.colObjects[i].cover is SnowCover)
            {
                // Snow placed by level design starts hidden and is revealed by InitBlizzard after
                // the first roar.
                gameController.colObjects[i].cover.transform.GetChild(0).gameObject.SetActive(false);
                initialCovers.Add(gameController.colObjects[i]);
                gameController.goals.Add(gameController.colObjects[i].gameObject);
                _totalCovers++;
            }
        }

        // How many tiles each blizzard covers depends on the level and how many tries have been
        // used.
        tilesToCover = GameAdaptativeDifficulty.GetBlizzardTilesToCover(Level.Instance.SelectedLevel, GameController.Tries);
		UpdateGoal();

        initialized = true;

    }

    protected override void Start()
    {
        base.Start();

        Tutorials tut = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);

        // On the blizzard tutorial level the intro waits for the tutorial to end, then starts
        // without the half-second delay.
        if (tut != Tutorials.BLIZZARD)
            StartCoroutine(InitBlizzard());
        else
            Messenger.AddListener("BlizzardTutorialEnd", OnBlizzardTutorialEnd);
    }

    private void OnBlizzardTutorialEnd()
    {
        Messenger.RemoveListener("BlizzardTutorialEnd", OnBlizzardTutorialEnd);
        StartCoroutine(InitBlizzard(false));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger.RemoveListener<GameObject, Ball>("SnowCoverDestroyed", OnSnowCoverDestroyed);
        Messenger.RemoveListener<Ball, Ball>("BallConverted", OnBallConverted);
        Messenger.RemoveListener<Ball, Ball>("BallDuplicated", OnBallDuplicated);
        Messenger.RemoveListener("BlizzardTutorialEnd", OnBlizzardTutorialEnd);
        Messenger.RemoveListener<Ball, GameObject>("CoverMelted", OnCoverMelted);
    }

    public override bool CanWinInOneMove()
    {
        return GetTrueRemainingGoals() <= 2;
    }

    public override int GetRemainingGoals()
    {
        return GetTrueRemainingGoals();
    }

    public override string GetGoalName()
    {
        return "SnowCovers";
    }

	public override float GetRemainingGoalsPercentage()
	{
		// Example: 3 destroyed and 7 still covered gives 3/10, so 30 is rounded and 70 is
		// returned.
		int coversSeen = _numCoversDestroyed + GetTrueRemainingGoals();
		if (coversSeen <= 0)
			return 0;
		return (100 - Mathf.Round(Mathf.Clamp01((float)_numCoversDestroyed / (float)coversSeen) * 100));
	}

    /// <summary>
    /// The goals list can hold destroyed objects and tiles whose cover is gone, so only live, still
    /// covered entries are counted.
    /// </summary>
    private int GetTrueRemainingGoals()
    {
        int covered = 0;
        CollisionableObject collision = null;
        for(int i = 0, count = gameController.goals.Count; i < count; i ++)
        {
            if(gameController.goals[i] != null)
            {
                collision = gameController.goals[i].GetComponent<CollisionableObject>();
                if(collision != null && collision.IsCovered)
                    covered ++;
                collision = null;
            }
        }

        return covered;
    }

    public override void UpdateGoal()
    {
        int trueGoal = GetTrueRemainingGoals();

        // Keeps destroyed plus remaining equal to the total. Example: total 10, 6 still covered
        // and 3 counted as destroyed resets destroyed to 4.
        if (_totalCovers != _numCoversDestroyed + trueGoal)
        {
            _numCoversDestroyed = _totalCovers - trueGoal;
        }	

		LevelType _type = Level.Instance.SelectedLevel.type;

        if (_type != LevelType.FIGHT_THE_FREEZING)
        {
            Debug.LogWarning(this.name + ", GameModeFightTheFreezing component: level type is different to Fight the Freezing.");
        }
        else
        {
            gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _numCoversDestroyed, _totalCovers);
        }

        RemainingGoalsUpdated(GetRemainingGoals());
    }

    void OnCoverMelted(Ball meltSource, GameObject coverMelted)
    {
        // Only the first melt source of a cover is kept.
        if(meltSource != null && coverMelted != null && !meltedSources.ContainsKey(coverMelted))
        {    
            meltedSources[coverMelted] = meltSource;
        }
    }

    void OnSnowCoverDestroyed(GameObject _gameObject, Ball ball)
    {
        // Covers cleared after the win are not counted.
        if (_gameWon)
            return;

        gameController.goals.Remove(_gameObject);
        _numCoversDestroyed++;

        UpdateGoal();


        // we add the instance that destoyed the snowcover in the list 
        // in order to have less romping as it the worst case this instance
        // will be removed from the list and it won't ask for more 
        if (ball != null)
        {
            if (!ballsInstances.Contains(ball.GetInstanceID()))
             {
                ballsInstances.Add(ball.GetInstanceID());
             }

            // Credit goes to the whole duplication group of the root ball, so a twin that cleared
            // snow keeps its siblings from triggering a blizzard.
            int original = originalDuplicatedBall.ContainsKey(ball.GetInstanceID()) ? originalDuplicatedBall[ball.GetInstanceID()] : ball.GetInstanceID();

            if (twinBalls.ContainsKey(original))
            {
                foreach (int entry in twinBalls[original])
                {
                    if (!ballsInstances.Contains(entry))
                    {
                        ballsInstances.Add(entry);
                    }
                }
            }

        }       
        // if there is not source we check the meltedSources in case the snowtile was destoyed by a melting insect 
        // that should count as ball that destoyed the tile and at the end of the moves it will ask for more balls
        // in case the snowtiles are not destroyed
        else if (_gameObject != null && meltedSources != null && meltedSources.ContainsKey(_gameObject) 
            && !ballsInstances.Contains(meltedSources[_gameObject].GetInstanceID()))
        {
            // A melting insect's ball takes the credit once, and the entry is dropped so it cannot
            // be reused.
            ballsInstances.Add(meltedSources[_gameObject].GetInstanceID());
            meltedSources.Remove(_gameObject);
        }

        if (!gameAlreadyLost && !_gameWon && IsLevelWon())
        {
            _gameWon = true;
            gameController.Win(_gameObject, ball);
        }
    }

    bool IsLevelWon()
    {
        return GetTrueRemainingGoals() <= 0;
    }

    public override void NoMoreBalls()
    {   
        if (!_gameWon)
        {
            CancelInvoke();
        
            gameController.ShowMoreBallsPopover();
            
        }
    }

    public override void BallDied(Ball ball)
    {
        // No roar once the game is won or when no tile can take snow.
        if (_gameWon || AvailableTilesToCover() <= 0)
            return;

        bool exotic = true;

        if (ballsInstances.Contains(ball.GetInstanceID()))
        {
            exotic = false;
            // Removing the id uses up this ball's credit, so it counts only once.
            ballsInstances.Remove(ball.GetInstanceID());
        }
        int original = originalDuplicatedBall.ContainsKey(ball.GetInstanceID()) ? originalDuplicatedBall[ball.GetInstanceID()] : ball.GetInstanceID();

        originalDuplicatedBall.Remove(ball.GetInstanceID());
        if (twinBalls.ContainsKey(original))
        {
            twinBalls[original].Remove(ball.GetInstanceID());

            // The group's list also holds the root id, so only the last group member to die can
            // trigger the roar, and only when none of them was credited.
            if (twinBalls[original].Count == 0)
            {
                twinBalls.Remove(original);
            }
            else
            {
                exotic = false;
            }

        }

        if (exotic)
        {
            StartCoroutine(WaitForRoar());
        }
    }

    public void OnBallConverted(Ball oldBall, Ball newBall)
    {

        // A converted ball is a new instance and would otherwise lose its credit.
        if (ballsInstances.Contains(oldBall.GetInstanceID()))
        {
            ballsInstances.Remove(oldBall.GetInstanceID());
            ballsInstances.Add(newBall.GetInstanceID());
        }
    }

    public void OnBallDuplicated(Ball original, Ball duplicate)
    {
        // Duplicates always map to the root id, so duplicating a duplicate adds to the same group
        // rather than starting a new one.
        int id = originalDuplicatedBall.ContainsKey(original.GetInstanceID()) ? originalDuplicatedBall[original.GetInstanceID()] : original.GetInstanceID();

        originalDuplicatedBall[duplicate.GetInstanceID()] = id;

        if (twinBalls.ContainsKey(id))
        {
            twinBalls[id].Add(duplicate.GetInstanceID());
        }
        else
        {
            List<int> l = new List<int>();
            l.Add(duplicate.GetInstanceID());
            l.Add(id);
            twinBalls[id] = l;
        }

        // A duplicate of an already credited group is credited as well.
        if (ballsInstances.Contains(id) || ballsInstances.Contains(original.GetInstanceID()))
        {
            ballsInstances.Add(duplicate.GetInstanceID());
        }
    }

    IEnumerator InitBlizzard(bool initialDelay = true)
    {
        if (initialDelay)
            yield return new WaitForSeconds(0.5f);

        // Waits until Init has built the initial cover list.
        while (!initialized)
        {
            yield return new WaitForSeconds(0.25f);
        }

        _marshmallow = FindObjectOfType<MarshmallowAnimationController>();

        if (_marshmallow != null)
        {
            _marshmallow.Roar();
        }
        else
        {
            Debug.LogError("GameModeFightTheFreezing: _marshmallow is null");
        }

        yield return new WaitForSeconds(1.3f);
        GameObject appearParticlesInstance = null;

        for (int i = 0; i < initialCovers.Count; i++)
        {
            if (initialCovers[i] != null && initialCovers[i].cover != null)
            {
                if (initialCovers[i].cover.transform.childCount > 0)
                    initialCovers[i].cover.transform.GetChild(0).gameObject.SetActive(true);

                if (initialCovers[i].cover.appearParticles != null)
                {
                    appearParticlesInstance = Instantiate(initialCovers[i].cover.appearParticles, initialCovers[i].cover.transform.GetChild(0).position, initialCovers[i].cover.transform.GetChild(0).rotation) as GameObject;
                    appearParticlesInstance.transform.SetParent(initialCovers[i].transform);
                    Destroy(appearParticlesInstance, 5);
                }
                // A random pause of up to 0.02 s between covers staggers the reveal.
                yield return new WaitForSeconds(UnityEngine.Random.Range(0, 0.02f));
            }
        }
        // The initial list is used only for this intro.
        initialCovers = null;
    }

    int AvailableTilesToCover()
    {
        int tilesAvailable = 0;
        for (int i = 0, count = gameController.colObjects.Count; i < count; i++)
        {
            if (gameController.colObjects[i].CanBeCoveredBySnow)
            {
                tilesAvailable++;
            }
        }
        return tilesAvailable;
    }

    IEnumerator WaitForRoar()
    {
        // The roar waits until a possible win has been resolved.
        while (GameController.instance.CheckPossibleWin())
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (!_marshmallow.isRoaring)
        {
            _marshmallow.Roar();
            // Invoked by name, so renaming Blizzard breaks this without a compile error.
            Invoke("Blizzard", 1.5f);
        }
        else
        {
            // A death during a roar makes the next blizzard bigger. Example: 3 tiles with the
            // multiplier raised to 2 gives 6 tiles.
            tilesToCoverMultiplier++;
        }
    }

    // Snow really falls
    public void Blizzard()
    {
        if (_gameWon)
            return;

		List<CollisionableObject> availableTiles = new List<CollisionableObject>();

        for (int i = 0, count = gameController.colObjects.Count; i < count; i++)
        {
            if (gameController.colObjects[i].CanBeCoveredBySnow)
            {
                availableTiles.Add(gameController.colObjects[i]);
            }
        }

		int tilesLeftToCover = tilesToCover * tilesToCoverMultiplier;

        // The multiplier applies to one blizzard only.
        tilesToCoverMultiplier = 1;

		// Stops when the quota is met or no free tile is left, whichever comes first.
		while (tilesLeftToCover > 0 && availableTiles.Count > 0)
		{
			int randomNum = UnityEngine.Random.Range(0, availableTiles.Count);

			if (availableTiles[randomNum].CanBeCoveredBySnow)
			{
				availableTiles[randomNum].Cover(CoverType.SNOW);
				gameController.goals.Add(availableTiles[randomNum].gameObject);
				availableTiles.RemoveAt(randomNum);
				tilesLeftToCover--;
                // New covers add to the total, so progress is measured against every cover ever
                // placed.
                _totalCovers++;
			}
			else
			{
				Debug.LogError("cant be covered!!!");
			}	
		}
        UpdateGoal();
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Only the counters are saved. The goals list is not part of the snapshot.
        GameModeFightTheFreezingMemento memento = new GameModeFightTheFreezingMemento();
        memento.numCoversDestroyed = _numCoversDestroyed;
        memento.totalCovers = _totalCovers;
        caretaker.AddMemento(this, memento);
    }

    // Recover last memento
    public override void RestoreFromMemento(Memento memento)
    {
        GameModeFightTheFreezingMemento _m = memento as GameModeFightTheFreezingMemento;
        _numCoversDestroyed = _m.numCoversDestroyed;
        _totalCovers = _m.totalCovers;
        // UpdateGoal runs one second later by name and then resyncs the destroyed count from the
        // covers actually present.
        Invoke("UpdateGoal", 1);
    }

}
