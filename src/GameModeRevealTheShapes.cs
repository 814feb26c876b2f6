/*
 * Runs a mode where a shape is revealed once every object listed in front of it is destroyed. Init
 * registers each child shape as a goal and subscribes to ObjectDestroyed. Each destroyed blocker
 * is removed from every shape's list, and a shape whose list empties is revealed and counted.
 * Reaching the shape total triggers the win. Only the revealed count is saved and restored.
 */
using UnityEngine;

public class GameModeRevealTheShapes : GameMode {
	private ShapeObject[] _shapes;
	private int _numGoals;
	private int _totalGoals;
	
	public GameModeRevealTheShapes()
	{
	}
	
	public override void Init() {
		
		Messenger.AddListener<MortalObject>("ObjectDestroyed", OnObjectDestroyed);
		
		_shapes = GetComponentsInChildren<ShapeObject>();
		// Every child shape is one goal, so the total is fixed at Init.
		_numGoals = _shapes.Length;
		for(int loop = 0; loop < _shapes.Length; loop++) {
			gameController.goals.Add(_shapes[loop].gameObject);
			_shapes[loop].Initialize();
		}
		
		_totalGoals = 0;
		
		UpdateGoal();
	}
	
	protected override void OnDestroy() {
		base.OnDestroy();
		Messenger.RemoveListener<MortalObject>("ObjectDestroyed", OnObjectDestroyed);
	}
	
	private void OnObjectDestroyed(MortalObject objectHit) {
		for(int loop = 0; loop < _shapes.Length; loop++) {
			// An object that still has lives is ignored unless it is a booster.
			if(objectHit.LivesLeft == 0 || objectHit is BoosterObject) {  
				if(_shapes[loop].objectsInFront.Contains((CollisionableObject)objectHit)) {
					_shapes[loop].objectsInFront.Remove((CollisionableObject)objectHit);
					// The reveal fires as the last blocker leaves the list.
					if(_shapes[loop].objectsInFront.Count == 0) {
						OnShapeRevealed(_shapes[loop], null);
					}
				}	
			} 
		}
	}
	
	private void OnShapeRevealed(ShapeObject shape, Ball ball) {
		shape.RevealEffect();
		_totalGoals++;	
		UpdateGoal();
		// The win runs only when every shape is revealed, and the flags block a second win or a
		// win after a loss.
		if(_numGoals != _totalGoals) return;
		if(!gameAlreadyLost && !GameMode._gameWon) {
			if(SoundManager.Instance.GameSounds != null) SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.lastHit, 1, 0);
		    GameMode._gameWon = true;
			
			gameController.Win(shape.gameObject, ball);
		}
	}
	
	
	
	public override void UpdateGoal() {
		gameController.goalContainer.SetGoal(Level.Instance.SelectedLevel, _totalGoals, _numGoals, -1, -1, -1, -1, -1, -1);
		RemainingGoalsUpdated(GetRemainingGoals());
	}
	
	public override bool CanWinInOneMove(){

		return false;
	}

	public override int GetRemainingGoals() {
		return (_numGoals - _totalGoals);
	}
	
	public override float GetRemainingGoalsPercentage() {
		// With 1 of 3 revealed, 1/3 rounds to 33 percent done, so 67 remains.
		return (100 - Mathf.Round(Mathf.Clamp01((float)_totalGoals/(float)_numGoals)*100));
	}
	
	public override string GetGoalName() {
		return "Shapes";
	}
	
	public override void RemainingGoalsUpdated (int _remainingGoals){
		remainingGoals = _remainingGoals;
	}
	
	protected override void OnSaveToMemento(Caretaker caretaker) {
		GameModeBaseMemento m = new GameModeBaseMemento();
		// The revealed count goes into the base memento's numGoals field.
		m.numGoals = _totalGoals;
		caretaker.AddMemento(this, m);
	}
	
	public override void RestoreFromMemento(Memento memento) {
		GameModeBaseMemento m = memento as GameModeBaseMemento;
		_totalGoals = m.numGoals;
		UpdateGoal();
	}
}
