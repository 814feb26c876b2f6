using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using MiniJSON;

/// <summary>
/// Singleton with general score-related methods
/// </summary>
public class ScoreManager : MonoBehaviour
{
    private const string SCORING_DATA_FILENAME = "ScoringData";                                                  // Filename of JSON data source which stores default score values
    /// <summary>
    /// Static and shared by all instances. It is filled in Awake and set to null in OnDestroy, so
    /// the static methods below only work while an instance is alive.
    /// </summary>
    private static Dictionary<string, object> scoringData;                                                       // IDictionary created from the JSON data source file
    private int score;                                                                                           
    [HideInInspector] public int bonusScore;                                                                     // Amount of score added through the bonus meter
    public ScoreContainer scoreContainer;                                                                        // Score display
    public GameObject scorePrefab;                                                                               // Prefab of message to show after destroying an object/change in score
    private Dictionary<Ball, Dictionary<string, int>> scoreProgress;                                             // For tracking how many objects you have destroyed with one ball in one category

    private bool _gameWon;

    public int Score
    {
        get
        {
            return score;
        }
        private set
        {
            score = value;
            // Fires on every change, including each AddScore call, whether or not the points went
            // to the bonus meter.
            Messenger.Broadcast("ScoreChanged");
        }
    }

    private void Awake()
    {
        loadData();
    }

    private void Start()
    {
        scoreProgress = new Dictionary<Ball, Dictionary<string, int>>();
        Messenger.AddListener<MonoBehaviour, Ball>("Scored", OnScored);
        Messenger.AddListener<Vector3, SpecialShot>("ScoredSpecialShot", OnScoredSpecialShot);
        Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);   
        Messenger.AddListener("GameWon", OnGameWon);     
        Messenger.AddListener("GameWinSequenceFinished", OnGameWinSequenceFinished);     

        LevelData levelData = Level.Instance.SelectedLevel;
        // The selected level's scores need at least three entries.
        scoreContainer.Initialize(levelData.scores[0], levelData.scores[1], levelData.scores[2]); // This initialization is done for the bonus meter (the "pot of gold")
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener<MonoBehaviour, Ball>("Scored", OnScored);
        Messenger.RemoveListener<Vector3, SpecialShot>("ScoredSpecialShot", OnScoredSpecialShot);
        Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);
        Messenger.RemoveListener("GameWon", OnGameWon);
        Messenger.RemoveListener("GameWinSequenceFinished", OnGameWinSequenceFinished);

        scoringData = null;
    }

    private void loadData()
    {
        TextAsset asset = Resources.Load<TextAsset>(SCORING_DATA_FILENAME);
        // This is null if the file's top level is not a JSON object.
        scoringData = Json.Deserialize(asset.text) as Dictionary<string, object>;
    }

    /// <summary>
    /// Hard sets score to given amount
    /// </summary>
    public void SetScore(int score)
    {
        Score = score;
        scoreContainer.SetScore(score);
    }

    /// <summary>
    /// Adds a number of points to the score/bonus meter
    /// </summary>
    public void AddScore(int toAdd, bool bonus = false)
    {
        Score += toAdd;

        // Bonus points raise Score but are not sent to the display; they are only tallied in
        // bonusScore.
        if (!bonus) scoreContainer.Add(toAdd);
        else bonusScore += toAdd;
    }

    /// <summary>
    /// Called every time an object is destroyed by a ball
    /// </summary>
    private void OnScored(MonoBehaviour objMonobehaviour, Ball ball)
    {
        if (objMonobehaviour == null) return;


        // Throws if the destroyed object does not implement IScoreObject.
        IScoreObject scoreObj = (IScoreObject)objMonobehaviour;
        int score = 0;

        #region Calculate score
        if (ball != null)
        {
            // Counts hits per ball and category. The first hit counts 1, so GetScore receives 1,
            // 2, 3... as the combo grows. The multiplier applies only here, not to scoring without
            // a ball.
            if (scoreProgress.ContainsKey(ball))
            {
                if (scoreProgress[ball].ContainsKey(scoreObj.Category)) scoreProgress[ball][scoreObj.Category]++;
                else scoreProgress[ball].Add(scoreObj.Category, 1);
            }
            else
                scoreProgress.Add(ball, new Dictionary<string, int>() { { scoreObj.Category, 1 } });

            score = scoreObj.GetScore(scoreProgress[ball][scoreObj.Category]) * GameController.instance.scoreMultiplier;
        }
        else
        {
            score = scoreObj.GetScore(1);
        }
        #endregion

        #region Show message
        bool isGoal = objMonobehaviour is MortalObject ? (objMonobehaviour as MortalObject).isGoal : false;

        // The popup is skipped at lower quality, but the points are still added below.
        if (AppConfig.Instance.Quality > QualityLevel.MEDIUM) ShowScore(objMonobehaviour.transform.position, score, false, isGoal);
        #endregion

        AddScore(score);
    }

    public void ShowScore(Vector3 place, int score, bool isSpecialShot = false, bool isGoal = false, Color? color = null, bool inCannon = false)
    {
        GameObject scoreGO = (GameObject)Instantiate(scorePrefab, place, Quaternion.identity);                       // Instantiate score message prefab sitting at the object destroyed location

        ScoreSign signObj = scoreGO.GetComponent<ScoreSign>();

        signObj.Initialize(score, isSpecialShot, isGoal, color.HasValue ? color.Value : Color.yellow, inCannon);
    }

    private void OnScoredSpecialShot(Vector3 place, SpecialShot specialShot)
    {
        // After a win no special shot popup is shown. Either way, this method adds nothing to
        // Score.
        if (_gameWon) return;

        Dictionary<string, float> dict = GetDictionaryFromCategory("specialshots");

        int score = 0;
        // Any other shot leaves score at 0. A missing key throws, as does a missing specialshots
        // category, since dict is then null.
        switch (specialShot)
        {
            case SpecialShot.colorDash:    score = (int)dict["colordashPoints"];    break;
            case SpecialShot.longShot:     score = (int)dict["longshotPoints"];     break;
            case SpecialShot.superSlide:   score = (int)dict["superslidePoints"];   break;
            case SpecialShot.rimshotMaster: score = (int)dict["rimshotMasterPoints"]; break;
        }

        // Show score
        ShowScore(place, score, true);
    }

    private void OnBallDied(Ball ball, bool normalDeath)
    {
        // Dropping the entry restarts the combo count at 1 if the same Ball scores again.
        if (scoreProgress.ContainsKey(ball))
            scoreProgress.Remove(ball);
    }

    private void OnGameWon()
    {
        _gameWon = true;
    }

    private void OnGameWinSequenceFinished()
    {
    }



    #region Score calculation methods

    /// <summary>
    /// Returns score based on calculations and params in the IDictionary getted from JSON
    /// </summary>
    public static int DefaultScoreMethod(IScoreObject obj, int rebounds)
    {
        // The category must exist in the scoring data; a null dict throws on the first
        // TryGetValue.
        Dictionary<string, float> dict = GetDictionaryFromCategory(obj.Category);

        int basePoints = 100;
        // This default is so high that secondIncrement never applies unless the data sets
        // firstCombo.
        int firstCombo = 9999;
        float firstIncrement = 1.0f;
        float secondIncrement = 1.0f;

        float floatTryGet = 0;

        // Assign values getted from dictionary to each variable before calculations
        if (dict.TryGetValue("basePoints", out floatTryGet))
            basePoints = (int)floatTryGet;

        if (dict.TryGetValue("firstCombo", out floatTryGet))
            firstCombo = (int)floatTryGet;

        if (dict.TryGetValue("firstIncrement", out floatTryGet))
            firstIncrement = (float)floatTryGet;

        if (dict.TryGetValue("secondIncrement", out floatTryGet))
            secondIncrement = (float)floatTryGet;


        float score;
        // Calculate score
        if (rebounds <= firstCombo)
            score = basePoints + firstIncrement * rebounds;
        else
            score = basePoints + secondIncrement * rebounds;

        // The cast truncates toward zero, so 120.9 becomes 120.
        return (int)score;
    }

    public static Dictionary<string, float> GetDictionaryFromCategory(string category)
    {
        // Check if exists data from category
        if (scoringData.ContainsKey(category))
        {
            Dictionary<string, object> catDict = scoringData[category] as Dictionary<string, object>;                // Getting the scoring instructions for the current category from the scoring data

            Dictionary<string, float> newDict = new Dictionary<string, float>();                                     // For each config value, if it is a double or a int (normally only uses floats)
            foreach (string key in catDict.Keys)
            {                                                                                                        // add to a new dictionary, casted as a float
                // MiniJSON yields double for numbers with a fraction or exponent and long for
                // whole numbers. Any other value type throws on the unboxing cast.
                if (catDict[key] is double)
                    newDict.Add(key, (float)((double)catDict[key]));
                else
                    newDict.Add(key, (float)((int)(long)catDict[key]));

            }
            return newDict;
        }
        else
        {
            Debug.LogWarning("Scoring data doesnt contain category " + category + "!");
            return null;
        }
    }

    #endregion
}
