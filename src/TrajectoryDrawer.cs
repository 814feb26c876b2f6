using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the cannon's aim into the LineRenderer on this object: the predicted path of the next
/// ball up to its first contact, or through superAimSteps bounces with super aim, with the hit
/// indicator at its end. The line takes the tint of the next ball's type and fades in and out.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class TrajectoryDrawer : MonoBehaviour
{
	public Cannon cannon;
	public GameObject hitIndicator;
	public GameObject superAimParticles;
	public DrawerConfig[] drawerConfigs = new DrawerConfig[0];

	public float ballRadius = 0.192f;
	public int superAimSteps = 3;
	public bool simulateMoveIfSuperAim = true;
	public int maxPoints = 80;
	public float fadeSpeed = 6f;

	[HideInInspector]
	public float maxVelocity = float.MaxValue;
	[HideInInspector]
	public bool superAim;
	[HideInInspector]
	public bool draw = true;

	public List<Vector3> CurrentDrawerPoints { get; private set; }

	private LineRenderer _line;
	private bool _visible;
	private bool _rendererEnabled = true;
	private float _alpha;
	private Color _color = Color.white;
	private Color _targetColor = Color.white;
	private Vector2 _lastVelocity;
	private bool _lastSuperAim;
	private float _lastDrawTime = float.MinValue;
	private static readonly List<CollisionableObject> noGoals = new List<CollisionableObject>();

	void Awake()
	{
		_line = GetComponent<LineRenderer>();
		CurrentDrawerPoints = new List<Vector3>();
	}

	void Update()
	{
		_color = Color.Lerp(_color, _targetColor, Time.deltaTime * fadeSpeed);
		_alpha = Mathf.MoveTowards(_alpha, _visible ? 1f : 0f, Time.deltaTime * fadeSpeed);
		ApplyColor();

		if (!_visible && _alpha <= 0f && hitIndicator.activeSelf)
			hitIndicator.SetActive(false);
	}

	/// <summary>
	/// Predicts and shows the path of a ball leaving the spawner with this velocity, clamped to
	/// maxVelocity. An unchanged aim is only recomputed every cannon.lineRefreshPeriod.
	/// </summary>
	public void DrawLong(Vector3 velocity)
	{
		if (!draw)
			return;

		Vector2 v = Vector3.ClampMagnitude(velocity, maxVelocity);
		if (!_visible || v != _lastVelocity || superAim != _lastSuperAim || Time.time - _lastDrawTime >= cannon.lineRefreshPeriod)
		{
			_lastVelocity = v;
			_lastSuperAim = superAim;
			_lastDrawTime = Time.time;

			CurrentDrawerPoints = TrajectoryPredictor.GetTrajectory(1f, cannon.spawner.position, v, superAim ? superAimSteps : 0,
				ballRadius * Level.Instance.SelectedLevel.scale, GameController.instance.ballsLayerMask, maxPoints, noGoals, null, -1f).trajectory;

			_line.positionCount = CurrentDrawerPoints.Count;
			_line.SetPositions(CurrentDrawerPoints.ToArray());
			hitIndicator.transform.position = CurrentDrawerPoints[CurrentDrawerPoints.Count - 1];
		}

		_visible = true;
		hitIndicator.SetActive(true);
		superAimParticles.SetActive(superAim);
		ApplyColor();
	}

	/// <summary>
	/// The line takes the tint configured for this ball type, white when none is. With instant the
	/// tint applies at once, otherwise it blends in.
	/// </summary>
	public void ChangeConfig(BallType ballType, bool instant)
	{
		_targetColor = Color.white;
		foreach (DrawerConfig config in drawerConfigs)
		{
			if (config.ballType == ballType)
			{
				_targetColor = config.tintColor;
				break;
			}
		}

		if (instant)
			_color = _targetColor;
		ApplyColor();
	}

	/// <summary>
	/// With fade the line fades out, otherwise it disappears at once.
	/// </summary>
	public void Hide(bool fade)
	{
		if (fade)
		{
			_visible = false;
			CurrentDrawerPoints = new List<Vector3>();
			superAimParticles.SetActive(false);
		}
		else
		{
			HideNoAnim();
		}
	}

	public void HideNoAnim()
	{
		_visible = false;
		_alpha = 0f;
		CurrentDrawerPoints = new List<Vector3>();
		hitIndicator.SetActive(false);
		superAimParticles.SetActive(false);
		ApplyColor();
	}

	public void EnableDrawerRenderer()
	{
		_rendererEnabled = true;
		ApplyColor();
	}

	public void DisableDrawerRenderer()
	{
		_rendererEnabled = false;
		ApplyColor();
	}

	private void ApplyColor()
	{
		Color color = new Color(_color.r, _color.g, _color.b, _color.a * _alpha);
		_line.startColor = color;
		_line.endColor = new Color(color.r, color.g, color.b, 0f);
		_line.enabled = _rendererEnabled && _alpha > 0f;
	}
}
