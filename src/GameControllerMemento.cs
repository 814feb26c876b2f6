/*
 * Holds game-controller values as a Memento: score, ball count and positions, score multiplier,
 * and goal objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameControllerMemento : Memento
{
	public int                      score;
    public int                      numBalls;
	public List<Vector3>            ballsToUndo;
	public int                      scoreMultiplier;
    public List<GameObject>         goals;
}
