using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Replaces GoalCandidate objects in the scene with circle or square goal prefabs, chosen at random
/// by weight.
/// </summary>
public class RandomGoals : MonoBehaviour {
	public LogsLevel logs = LogsLevel.essential;
	public enum LogsLevel {
		none,		// no logs
		essential,	// Solo mensajes de error
		all			// Logs varios (normalmente Debug)
	}
	public GameObject circleGoal;
	public GameObject squareGoal;
    private int maxRamdonGoals;

	public void DoRandomGoals(TilesToBend tilesToBend){
		GoalCandidate[] goalCandidateObjects = FindObjectsOfType(typeof (GoalCandidate)) as GoalCandidate[];
		// no continuamos si no hay candidatos a goals
		if (goalCandidateObjects.Length <= 0) {
			if (logs == LogsLevel.all)
            {
                Debug.Log(this.name + ": No se han definido candidatos a objetivos en el nivel.");
            }
		} else {
			if (logs == LogsLevel.all)
                Debug.Log(this.name + ": Número de candidatos a objetivos: " + goalCandidateObjects.Length);
            // The number of goals comes from the selected level; zero or less leaves all
            // candidates untouched.
            maxRamdonGoals = Level.Instance.SelectedLevel.randomGoals;

			if (maxRamdonGoals > 0)
            {
                ReplaceCandidatesByGoals(goalCandidateObjects, tilesToBend);
			}
		}
	}

	private void ReplaceCandidatesByGoals(GoalCandidate[] goalCandidateObjects, TilesToBend tilesToBend){
		// cada elemento tiene un peso que define la probabilidad de ser el seleccionado, el metodo random n poder devuelve elementos aleatorios con probabilidad definida llamado RandomWeigthed
        List<GoalCandidate> goalCandidatesList = new List<GoalCandidate>(goalCandidateObjects);
        // Each pick is removed from the list so no candidate is chosen twice.
        for (int i = 0; i < maxRamdonGoals; ++i) {
            GoalCandidate goalCandidate = goalCandidatesList.RandomWeighted(cand => cand.Weight);
			// la lista completa ya se ha recorrido existe proteccion contra nulos
			if (goalCandidate != null)
				Replace(goalCandidate, tilesToBend);
			else
                break;
            // The last remaining candidate is never removed; the loop stops with a warning
            // instead, so at most Count goals are placed.
            if (goalCandidatesList.Count > 1)
                goalCandidatesList.Remove(goalCandidate);
			else {
                Debug.LogWarning(this.name + ": there are less random goals candidates that the requested number.");
				break;
			}
        }
    }

    /// <summary>
    /// The prefab follows the candidate's tileForm; any other form instantiates nothing and stores
    /// null.
    /// </summary>
    private void Replace(GoalCandidate goalCandidate, TilesToBend tilesToBend)
    {
		// el objetivo a instanciar viene determinado por la variable forma de la propia goalCandidate
		CollisionableObject co = null;
		if (goalCandidate.tileForm == TileForm.circle)
			co = GameElementsPrefabUtility.InstantiateAndSubstitute (goalCandidate.gameObject, circleGoal, tilesToBend, true, false, true).GetComponent<CollisionableObject>();
		else if (goalCandidate.tileForm == TileForm.square)
			co = GameElementsPrefabUtility.InstantiateAndSubstitute (goalCandidate.gameObject, squareGoal, tilesToBend, true, false, true).GetComponent<CollisionableObject>();

		// copiamos las propiedades que interesan (físicas no necesitan copiarse por que se inicilizan en awake
		goalCandidate.instantiatedCandidate = co as MortalObject;

	}
}
