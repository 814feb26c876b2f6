using UnityEngine;
using UnityEngine.UI;


public class EventListElement : MonoBehaviour
{
    public Text nameText;
    public Text initTime;
    public Text endTime;
    public Text maxLeagues;

    string _eventID;

    public string EventID
    {
        get { return _eventID; }
        // Also writes the raw ID into nameText, replacing any earlier name.
        set 
        {
            _eventID = value;
            nameText.text = value;
        }
    }

    public RankedEventsScene rankedEventScene;

    public void CleanEvent()
    {
        // Needs rankedEventScene assigned before this runs.
        rankedEventScene.CleanEvent(_eventID);
    }
}
