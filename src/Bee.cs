using UnityEngine;
using System.Collections;

/// <summary>
/// Control bee movement towards a target using a predefined spline and some animations depending where it is
/// </summary>
public class Bee : MonoBehaviour {

	#region Public inspector properties
	/// <summary>
	/// Dropped once per target when the bee passes over it on the way back; the drop is then given
	/// that target.
	/// </summary>
	public GameObject honeyDrop;
	public GameObject beeTrail;
	public float leftSpeed = 3.6f;
	public float rightSpeed = 4.8f;
	public float heightTop = 13.8f;
	public float heightCeil = 9.5f;
	[Range(1, 10)]
	public float closingScale = 6;
	[Range(1, 10)]
	public float returningScale = 3;
	public float inclinationAmount = 20f;
	public float rotationSmooth = 0.125f;
	public float heightSeparation = 10.5f;
	public Vector2 originControlLeft = new Vector2(-2,-4);
	public Vector2 beeControlLeft = new Vector2(4,-2);
	public Vector2 originControlRight = new Vector2(-2,-4);
	public Vector2 beeControlRight = new Vector2(0,-4);
	public float distanceX = 6f;
	public AnimationCurve heightUpLeftBees;
	public AnimationCurve heightUpRightBees;
	public AnimationCurve heightDownBees;
	#endregion

	#region Private fields
	private Transform _transform;
	private Transform[] _targets;
	private Transform _rendererParent;
	private GameModeHoney gameModeHoney;
	private Camera mainCamera;
	private Camera perspectiveCamera;
	private SplineBase _spline;
	private int honeySpreaded;
	/// <summary>
	/// Counts empty target slots that may be refilled with a new target while flying back.
	/// </summary>
	private int missingTargets = 0;
	private bool physicsPaused = false;
	#endregion

	// Reset variables to the inspector constructor values
	private void Reset()
	{
		leftSpeed = 3.6f;
		rightSpeed = 4.8f;
		heightTop = 13.8f;
		heightCeil = 9.5f;
		closingScale = 6;
		returningScale = 3;
		inclinationAmount = 20f;
		rotationSmooth = 0.125f;
		heightSeparation = 10.5f;
		originControlLeft = new Vector2(-2,-4);
		beeControlLeft = new Vector2(4,-2);
		originControlRight = new Vector2(-2,-4);
		beeControlRight = new Vector2(0,-4);
		distanceX = 6f;
	}
		
	#region Unity callbacks
	void Awake()
	{
		_transform = gameObject.transform;
		_rendererParent = _transform.GetChild(0);
		// StopSpreadingHoney restores this same resting rotation.
		_rendererParent.localRotation = Quaternion.Euler(0, 130, 0);
	}

	// Use this for initialization
	void Start ()
	{
		gameModeHoney = FindObjectOfType<GameModeHoney>();
		mainCamera = Camera.main;
		perspectiveCamera = GameObject.FindWithTag("PerspectiveCamera").GetComponent<Camera>();

		// Removed in OnDestroy so the messenger keeps no handler for a destroyed bee.
		Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
	}
	#endregion

	/// <summary>
	/// While paused the bee is hidden and its flight loop stands still.
	/// </summary>
	public void OnPausePhysics(bool pause)
	{
		physicsPaused = pause;
		GetComponentInChildren<SkinnedMeshRenderer>().enabled = !pause;
		beeTrail.SetActive(!pause);
	}

	private void EnableTrail()
	{
		beeTrail.SetActive(true);
	}

	public void SpreadHoney(CollisionableObject[] targets, SplineBase splineBase)
	{
		// Save targets to attack
		_targets = new Transform[targets.Length];
		// Null entries keep their slot and are counted as missing, so a replacement can fill them
		// later.
		for(int i = 0; i < targets.Length; i++)
		{
			if(targets[i] != null)
				_targets[i] = targets[i].transform;
			else 
				missingTargets++;
		}

		// Get direction and spline
		_spline = splineBase;

		StartCoroutine(SpreadingHoney());
	}

	IEnumerator SpreadingHoney() 
	{
		beeTrail.SetActive(true);

		if(SoundManager.Instance != null  && SoundManager.Instance.beesFlying != null)
		{
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.beesFlying, 1);  
		}

		// firstSectionLengthParam is the first curve's share of the whole spline, and its inverse
		// maps flight progress to 0..1 within that curve. For a first curve of 6 out of 10: 0.6
		// and about 1.67, so progress 0.3 reads the height curve at 0.5.
		float firstSectionLength = (float)_spline.bezierCurves[0].length;
		float firstSectionLengthParam = firstSectionLength / _spline.Length ;
		float firstSectionLengthParamPercent = 1/firstSectionLengthParam;

		//Check left of right bees
		bool leftSide = (_transform.position.x < 0);
		// Bees starting at or above heightSeparation use the up curves; the others use
		// heightDownBees.
		bool upZone = (_transform.position.y >= heightSeparation);

		//Calculate target time for destination
		float time = 0;
		if (leftSide)
			time = _spline.Length / leftSpeed;
		else
			time = _spline.Length / rightSpeed;
		float inverseTime = 1/time;

		float accumTime = 0;
		float normalizedAccumTime = 0;
		float lengthByTime = 0;
		bool returning = false;

		Vector3 positionInSpline = Vector3.zero;
		Vector3 direction = Vector3.zero;
		Vector3 lastDirection = Vector3.zero;

		float originalY = _transform.position.y;
		float heightCurve = 0;
		float customHeight = 0;
		float angle = 0;

		// A paused frame skips the accumTime step, so the flight picks up where it stopped.
		while(accumTime <= time)
		{
			if(physicsPaused)
			{
				yield return null;
				continue;
			}

			normalizedAccumTime = accumTime * inverseTime;
			lengthByTime = normalizedAccumTime * _spline.Length;

			// Set once, when the bee passes the end of the first curve; honey is only dropped
			// after that.
			if(!returning && lengthByTime >= firstSectionLength)
			{
				returning = true;
			}
			positionInSpline = _spline.PositionAtDistancePrecise(lengthByTime);

			if(normalizedAccumTime <= firstSectionLengthParam)
			{
				if(upZone)
				{ 
					if(leftSide)
						heightCurve = heightUpLeftBees.Evaluate(normalizedAccumTime * firstSectionLengthParamPercent);
					else
						heightCurve = heightUpRightBees.Evaluate(normalizedAccumTime * firstSectionLengthParamPercent);
				}
				else
					heightCurve = heightDownBees.Evaluate(normalizedAccumTime * firstSectionLengthParamPercent);
				
				// A positive curve value lifts toward heightTop and a negative one lowers toward
				// heightCeil. From y 11, 1 gives 13.8 and -1 gives 9.5.
				if(heightCurve >= 0)
					customHeight = originalY + (heightTop - originalY) * heightCurve;
				else
					customHeight = originalY + (originalY - heightCeil) * heightCurve;
				
				positionInSpline.y = customHeight;
			}
			else
				positionInSpline.y = heightTop;

			//Scale and rotate bee
			direction = (positionInSpline - _transform.position);

			// The change in heading is scaled into a bank angle and capped at 25 degrees.
			angle = Vector3.Angle(lastDirection, direction) * inclinationAmount;
			angle = Mathf.Clamp(angle, 0, 25);

			lastDirection = direction;
			_transform.position = positionInSpline;

			Quaternion lookAt = Quaternion.LookRotation(direction) * Quaternion.Euler(0,0,-angle);
			_rendererParent.rotation = Quaternion.Lerp(_rendererParent.rotation, lookAt, rotationSmooth);
			// Over the first 60% of the first curve the bee grows from 1 to closingScale. By the
			// end of that curve it shrinks to returningScale and keeps that size.
			if(normalizedAccumTime <= firstSectionLengthParam * 0.6f)
				_rendererParent.localScale = Vector3.Lerp(Vector3.one, Vector3.one*closingScale, normalizedAccumTime/(firstSectionLengthParam * 0.6f));
			else if(normalizedAccumTime > firstSectionLengthParam * 0.6f && normalizedAccumTime <= firstSectionLengthParam)
				_rendererParent.localScale = Vector3.Lerp(Vector3.one*closingScale, Vector3.one*returningScale, (normalizedAccumTime - firstSectionLengthParam * 0.6f)/ (firstSectionLengthParam - firstSectionLengthParam * 0.6f));
			
			if(returning)
			{
				// Runs before the drop check so lost targets are swapped or marked missing before
				// they are read.
				CheckTargetsContinueBeingValid();
				for(int i = 0; i < _targets.Length; i++)
				{
					if(_targets[i] == null) continue;
					if(IsAboveTarget(i) && !gameModeHoney.HasSpreadedAllHoney) //Shot honey only if can be spreaded
					{
						// Flagged before the drop exists, so the target counts as claimed while
						// the drop falls.
						_targets[i].GetComponent<CollisionableObject>().isGoingToBeCoveredByHoney = true;
						// x comes from the target. y is the bee's screen height turned into main
						// camera world space, set 0.5 lower.
						GameObject drop = Instantiate(honeyDrop, new Vector3(_targets[i].position.x, mainCamera.ScreenToWorldPoint(perspectiveCamera.WorldToScreenPoint(_transform.position)).y,0) + new Vector3(0,-0.5f,0), Quaternion.identity) as GameObject;
						drop.GetComponent<HoneyDrop>().SetTarget(_targets[i]);
						gameModeHoney.UpdateGoals(_targets[i].gameObject);
						// Cleared so each target gets at most one drop.
						_targets[i] = null;
						honeySpreaded++;
						gameModeHoney.HoneySpreaded();

						if (SoundManager.Instance != null  && SoundManager.Instance.beesDrops != null && SoundManager.Instance.beesDrops.Count > 0)
						{
							SoundManager.Instance.PlayOneShot(SoundManager.Instance.beesDrops[Random.Range(0, SoundManager.Instance.beesDrops.Count)], 1);  
						}
					}
				}
			}

			accumTime += Time.deltaTime;

			yield return null;
		}
		gameModeHoney.IncreaseFinishedBeesFlights();
		// Detached after the flight so the bee no longer follows its former parent.
		_transform.parent = null;

	}
		
	void CheckTargetsContinueBeingValid()
	{
		CollisionableObject c = null;
		bool canLookForOtherTargets = true;
		for(int i = 0; i < _targets.Length; i++)
		{
			if(_targets[i] == null) { // Target had missing targets
				// Once one lookup finds nothing, later empty slots wait until the next frame.
				if(missingTargets > 0 && canLookForOtherTargets)
				{
					CollisionableObject cNew = gameModeHoney.SelectNewTarget(_transform.position.x, null);
					if(cNew != null)
					{
						_targets[i] = cNew.transform;
						missingTargets--;
					}
					else 
						canLookForOtherTargets = false;
				}
				continue;
			}
			c = _targets[i].GetComponent<CollisionableObject>();
			// A target that can no longer take honey is swapped for another. If none is found, the
			// slot becomes a missing slot.
			if(!c.CanBeCoveredByHoney) // Target can't be visited anymore
			{
				CollisionableObject cNew = gameModeHoney.SelectNewTarget(_transform.position.x, c);
				if(cNew != null)
				{
					_targets[i] = cNew.transform;
				}
				else  // If the target is destroyed, make ir a missing target
				{
					_targets[i] = null;
					missingTargets++;
				}
			}
		}
	}

	bool IsAboveTarget(int index)
	{
		Vector3 beeWorldPosOnPerspectiveCamera = perspectiveCamera.WorldToScreenPoint(_transform.position);
		Vector3 beezWorldPosOnNormalCamera = mainCamera.WorldToScreenPoint(_targets[index].position);

		// Compares screen x from two cameras: the bee is seen by the perspective camera, the
		// target by the main camera.
		return beeWorldPosOnPerspectiveCamera.x >= beezWorldPosOnNormalCamera.x;
	}

	public void StopSpreadingHoney()
	{
		StopAllCoroutines();
		_transform.localRotation = Quaternion.identity;
		_rendererParent.localRotation = Quaternion.Euler(0, 130, 0);
		_rendererParent.localScale = Vector3.one;
	}
}
