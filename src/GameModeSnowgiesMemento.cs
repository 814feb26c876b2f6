/*
 * Memento with the snowgie goal count, turns and snowgie list.
 */
using System.Collections.Generic;

public class GameModeSnowgiesMemento : Memento {
	public int numSnowgiesGoals;
	public int turns;
	public List<Snowgie> actualSnowgies;
}
