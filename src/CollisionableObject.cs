using System;
using System.Collections.Generic;
using UnityEngine;

// La clase abstracta de la que heredan todos los objetos con los que la bola rebota
public abstract class CollisionableObject : Originator, IScoreObject
{
	public const float SLIDE_ANGLE = 30f; // Degree angle below which the ball slides down
	public const float SLIDE_SPEED_THRESHOLD = 2f; // Ball speed at which we consider slide friction is terminally zero
	public const float SLIDE_FRICTION_FACTOR = 0f; // Simulate sliding friction for static shapes

	// Para bloques, limitación de 1 capa de nieve/hielo (los bloques con capa de nieve están declarados estáticos al generar el puzzle)
	public Cover cover;
	public GameObject snowCoverPrefab; // Prefab de nieve (parte de Blocks no declarados estáticos)
	public GameObject grassCoverPrefab; // Prefab de hierba (parte de Blocks no declarados estáticos)
	public GameObject honeyCoverPrefab; // Prefab de miel (parte de Blocks no declarados estáticos)
	// Para objetos indestructibles, partes que respawnean
	public Sprite respawnSprite = null;

	protected Renderer _renderer;
	protected SpriteRenderer _spriteRenderer;
	protected SpriteMeshRenderer _spriteMeshRenderer;

	public bool isGoal = false;

	[SerializeField, HideInInspector]
	private Spline curve; // Curva a laq ue pertenece el bloque. Es posible que sea null
	[SerializeField, HideInInspector]
	private bool curved; // Bool para saber si está en una curva o no, y si es necesario recuperar el index de su spline por si se ha perdido la referencia.
	[SerializeField, HideInInspector]
	private int index; // Índice por el que ir consultando los efectos de los bloques de la curva

	[NonSerialized]
	public bool isGoingToBeCoveredByHoney; // Variable para evitar inconsistencias al crear la capa de miel

	// Variables para Activar y Desactivar la comprobación de efectos sólo en un principio.
	public string category = "default";
	public Joint2D joint;
	private bool activateEffectCheck = false;

	public bool coverGravity = true;

	public float bigAreaRadius = 3.0f;
	public float smallAreaRadius = 0.6f;
	public Vector2 smallAreaOffset = Vector2.zero;

	protected bool canBeCovered = true;

	protected List<Ball> ballsAlive = new List<Ball>();
	protected List<Ball> inBigArea = new List<Ball>();
	protected List<Ball> inSmallArea = new List<Ball>();

	private float distance = 0.0f;

	public abstract void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0);

	public string Category
	{
		get
		{
			return category;
		}
	}

	public virtual int GetScore(int rebounds)
	{
		return ScoreManager.DefaultScoreMethod(this, rebounds);
	}

	public Renderer renderer
	{
		get
		{
			return _renderer;
		}
	}

	// Función que comprueba si un bloque tiene que ser modificado, y lo guarda. Crea un Index y guarda el bloque.
	public Spline Curve
	{
		get
		{
			return curve;
		}
		set
		{
			// A spline with no bezier curves counts as not curved, and Index then returns null.
			if ((value == null) || (value.bezierCurves.Count == 0))
			{
				this.curved = false;
			}
			else
			{
				this.curved = true;
				SetIndex(value);
			}
			this.curve = value;
		}
	}

	public int? Index
	{
		get
		{
			// When the flag is false but a non-empty curve is still referenced, the index is
			// recomputed. This also re-registers this piece on its spline point.
			if (!curved)
			{
				if ((Curve == null) || (Curve.bezierCurves.Count == 0))
				{
					return null;
				}
				else
				{
					this.curved = true;
					SetIndex(Curve);
				}
			}
			return index;
		}

		set
		{
			// A null assignment leaves the stored index unchanged.
			if (value != null)
				index = (int)value;
		}
	}

	private void SetIndex(Spline curve)
	{
		index = SplineUtils.GetIndexFromPosition(curve, transform.position);
		// Registers this object as the piece at its spline point, so its neighbours' Previous and
		// Next can find it.
		curve.piecePoints[index].piece = this;
	}

	public CollisionableObject Previous
	{
		get
		{
			// No neighbours are reported off a curve or on a curve with a gap.
			if (Index != null && !Curve.hasGap)
			{
				SplinePoint previousPoint = Curve.piecePoints[(int)Index].Previous;
				return previousPoint == null ? null : previousPoint.piece;
			}
			else
				return null;
		}
	}

	public CollisionableObject Next
	{
		get
		{
			if (Index != null && !Curve.hasGap)
			{
				SplinePoint nextPoint = Curve.piecePoints[(int)Index].Next;
				return nextPoint == null ? null : nextPoint.piece;
			}
			else
				return null;
		}
	}

	// Variable CINEMÁTICA virtual para que puedan redefinirla otros bloques que puedan tener más métodos definidos para
	// saber si están vivos o no
	public virtual bool IsAlive
	{
		get
		{
			return gameObject.activeInHierarchy;
		}
	}

	public bool IsCovered
	{
		get
		{
			return ((cover != null) && (cover.IsActive));
		}
	}

	public bool CanBeCoveredBySnow
	{
		get
		{
			return (IsAlive && canBeCovered && (!IsCovered) && snowCoverPrefab != null);
		}
	}

	public bool CanBeCoveredByHoney
	{
		get
		{
			// isGoingToBeCoveredByHoney blocks a second honey cover while one is pending.
			return (IsAlive && canBeCovered && (cover == null || !cover.IsActive) && honeyCoverPrefab != null && !isGoingToBeCoveredByHoney);
		}
	}

	public void SetRenderers()
	{
		if (joint == null)
			joint = GetComponent<Joint2D>();

		if (joint != null)
		{
			InitializeRenderers();

			// Outside the editor the visuals move to a new JointedParent that takes this object's
			// place in the hierarchy, and this object becomes its child.
			if (!Application.isEditor)
			{
				GameObject jointedParent = new GameObject();
				jointedParent.name = "JointedParent";
				jointedParent.layer = gameObject.layer;

				if (_renderer != null && _spriteRenderer != null)
				{
					// Settings are copied before the original renderer is destroyed. Destroy only
					// takes effect at the end of the frame.
					SpriteRenderer spriteRenderer = jointedParent.AddComponent<SpriteRenderer>();
					spriteRenderer.sprite = _spriteRenderer.sprite;
					spriteRenderer.sortingLayerName = _spriteRenderer.sortingLayerName;
					spriteRenderer.sortingOrder = _spriteRenderer.sortingOrder;
					spriteRenderer.sharedMaterial = _spriteRenderer.sharedMaterial;

					Destroy(_spriteRenderer);

					_renderer = spriteRenderer;
					_spriteRenderer = spriteRenderer;
				}
				else if (_renderer != null && _spriteMeshRenderer != null)
				{
					MeshFilter meshFilter = jointedParent.AddComponent<MeshFilter>();
					MeshRenderer meshRenderer = jointedParent.AddComponent<MeshRenderer>();
					SpriteMeshRenderer spriteMeshRenderer = jointedParent.AddComponent<SpriteMeshRenderer>();

					// MeshFilter.mesh returns this object's own mesh instance, which the new
					// parent then uses and normalizes.
					Mesh mesh = GetComponent<MeshFilter>().mesh;
					meshFilter.mesh = mesh;
					meshRenderer.sharedMaterial = _renderer.sharedMaterial;

					SpriteMeshRenderer.NormalizeMeshUVs(jointedParent.GetComponent<MeshFilter>().mesh, null);

					spriteMeshRenderer.sprite = _spriteMeshRenderer.sprite;
					spriteMeshRenderer.layerId = _spriteMeshRenderer.layerId;
					spriteMeshRenderer.orderInLayer = _spriteMeshRenderer.orderInLayer;
					spriteMeshRenderer.tint = _spriteMeshRenderer.tint;

					// DestroyImmediate removes the mesh components at once, before _renderer is
					// reassigned.
					DestroyImmediate(_spriteMeshRenderer);
					DestroyImmediate(_renderer);
					DestroyImmediate(GetComponent<MeshFilter>());

					_renderer = spriteMeshRenderer.GetComponent<MeshRenderer>();
					_spriteMeshRenderer = spriteMeshRenderer;
				}
				else
				{
					Debug.LogError("No renderer found");
				}

				// The parent copies this transform before the reparenting below, so the object
				// keeps its world pose.
				jointedParent.transform.parent = transform.parent;
				jointedParent.transform.position = transform.position;
				jointedParent.transform.rotation = transform.rotation;
				jointedParent.transform.localScale = transform.localScale;

				transform.parent = jointedParent.transform;
			}
		}
	}

	public virtual void OnTriggerEnter2D(Collider2D other)
	{
		Bomb bomb = other.gameObject.GetComponent<Bomb>();

		if (bomb != null)
		{
			// Each object reacts in only one way: illuminables first, then sunflowers, then an
			// active cover.
			if (this is IlluminableObject)
			{
				IlluminableObject illuminable = this as IlluminableObject;

				// The flag keeps a second overlapping bomb from registering and lighting the same
				// object again.
				if (!illuminable.illuminatedByBomb)
				{
					bomb.AddObject(illuminable);

					illuminable.illuminatedByBomb = true;
					illuminable.Illuminate();
				}
			}
			else if (this is SunflowerObject)
			{
				bomb.AddObject(this as SunflowerObject);
			}
			else if (IsCovered)
			{
				bomb.AddObject(cover);
			}
		}
	}

	public virtual void OnTriggerExit2D(Collider2D other)
	{
		Bomb bomb = other.gameObject.GetComponent<Bomb>();

		if (bomb != null)
		{
			if (this is IlluminableObject)
			{
				// While the bomb is exploding, illuminated objects stay registered and lit.
				if (!bomb.IsExploding)
				{
					IlluminableObject illuminable = this as IlluminableObject;

					bomb.RemoveObject(illuminable);

					illuminable.illuminatedByBomb = false;
					illuminable.Unilluminate();
				}
			}
			else if (this is SunflowerObject)
			{
				bomb.RemoveObject(this as SunflowerObject);
			}
			else if (IsCovered)
			{
				bomb.RemoveObject(cover);
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Messenger.RemoveListener<GameObject>("BallInScene", OnBallInScene);
		Messenger.RemoveListener<Ball, Ball>("BallConverted", OnBallConverted);
		Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);
	}

	public virtual void InitializeRenderers()
	{
		if (_renderer == null)
			_renderer = GetComponent<Renderer>();

		if (_renderer != null && _renderer is SpriteRenderer)
			_spriteRenderer = (SpriteRenderer) _renderer;
		else if (_renderer != null && _renderer is MeshRenderer)
			_spriteMeshRenderer = GetComponent<SpriteMeshRenderer>();
	}

	protected virtual void Update()
	{
		if (activateEffectCheck && ballsAlive.Count > 0)
		{
			foreach (Ball ball in ballsAlive)
			{
				// Set the distance between the triggerable object and the ball
				distance = Vector2.Distance(new Vector2(transform.position.x, transform.position.y) + smallAreaOffset, ball.transform.position);

				// Distance operations are done between the platter middle transform and the ball.
				// Send messages if the ball is either in bigger-AND-not-smaller area, in smaller area, or none, relative to the triggerable object
				if (distance <= smallAreaRadius)
				{
					Messenger.Broadcast<CollisionableObject, Ball>("SmallAreaEntered", this, ball);

					if (!inSmallArea.Contains(ball))
						inSmallArea.Add(ball);
				}
				else if (distance > smallAreaRadius && distance <= bigAreaRadius)
				{
					if (inSmallArea.Contains(ball))
					{
						inSmallArea.Remove(ball);
						Messenger.Broadcast<CollisionableObject, Ball>("SmallAreaLeft", this, ball);
					}

					Messenger.Broadcast<CollisionableObject, Ball>("BigAreaEntered", this, ball);
	          
					if (!inBigArea.Contains(ball))
						inBigArea.Add(ball);
				}
				else if (distance > bigAreaRadius)
				{
					if (inSmallArea.Contains(ball))
					{
						inSmallArea.Remove(ball);
						Messenger.Broadcast<CollisionableObject, Ball>("SmallAreaLeft", this, ball);
					}

					if (inBigArea.Contains(ball))
					{
						inBigArea.Remove(ball);
						Messenger.Broadcast<CollisionableObject, Ball>("BigAreaLeft", this, ball);
					}
				}
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		// Small area gizmos
		if (activateEffectCheck && ballsAlive.Count > 0)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position + new Vector3(smallAreaOffset.x, smallAreaOffset.y, 0), smallAreaRadius);

			// Big area gizmos
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position, bigAreaRadius);
		}
	}

	public void ActivateEffectCheck(List<Ball> balls)
	{
		// Guarded so the three listeners are added only once. OnDestroy removes them.
		if (activateEffectCheck)
			return;

		Messenger.AddListener<GameObject>("BallInScene", OnBallInScene);
		Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);
		Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);

		activateEffectCheck = true;
		ballsAlive.Clear();
		ballsAlive.AddRange(balls);
	}

	protected void OnBallInScene(GameObject ball)
	{
		ballsAlive.Add(ball.GetComponent<Ball>());
	}

	protected virtual void OnBallConverted(Ball oldBall, Ball newBall)
	{ 
		// A null old ball only adds the new one.
		if (oldBall != null)
		{
			ballsAlive.Remove(oldBall);
		}

		ballsAlive.Add(newBall);
	}

	protected void OnBallDied(Ball ball, bool normalDeath)
	{
		ballsAlive.Remove(ball);
	}

	public virtual void Bounce(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction)
	{
		recalculatePrediction = true;
		Vector2 velocityResult;

		// A covered object hands the bounce to its cover when the contact falls inside the cover.
		// Hit is not called on that path.
		if (IsCovered && cover.HitInRange(contactPoint))
		{
			if (ball.previousCurvedObject != this && cover.Bounce(ball, collisionNormal, incomingVelocity, contactPoint, ball.previousCurvedObject, out velocityResult, out recalculatePrediction))
				ball.SetVelocity(velocityResult);
		}
		else
		{
			// alreadyCollided skips the velocity and position changes, but Hit below still runs.
			if (ball != null && !ball.alreadyCollided)
			{
				if (BounceVelocityModifier(ball, collisionNormal, incomingVelocity, contactPoint, ball.previousCurvedObject, out velocityResult, out recalculatePrediction))
					ball.SetVelocity(velocityResult);

				Vector2 positionResult;

				if (BouncePositionModifier(ball, collisionNormal, incomingVelocity, contactPoint, out positionResult))
					ball.SetPosition(positionResult, BounceDelay());
			}

			// Hit is not repeated while the ball's last curved object is this one.
			if (ball.previousCurvedObject != this)
				Hit(ball, contactPoint, incomingVelocity);
		}
	}

	// Función virtual que alterará la velocidad de la bola cuando colisione
	public virtual bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
	{
		// Curved sliding needs a curve without gaps and a speed above SLIDE_SPEED_THRESHOLD.
		// Slower or gapped contacts go to the joint bounce below.
		if (Curve != null && Index != null && !Curve.hasGap && incomingVelocity.magnitude > SLIDE_SPEED_THRESHOLD)
		{
			if (Curve.piecePoints[(int)Index].bezier != null)
			{
				BezierCurve contactBezierCurve = null;
				float contactBezierParam = SplineUtils.IntersectionParamWithLine(Curve.piecePoints [(int)Index].bezier, contactPoint, collisionNormal, out contactBezierCurve);
				if (contactBezierCurve == null)
					contactBezierCurve = Curve.piecePoints [(int)Index].bezier;

				// A parameter outside 0..1 means the contact line misses this bezier, so the
				// curved path is skipped.
				if (contactBezierParam >= 0f && contactBezierParam <= 1f)
				{
					Vector2 concaveNormal = contactBezierCurve.GetConcaveNormalAt(contactBezierParam);

					// The contact only counts as curved when the physics normal lies within 8
					// degrees of the curve's concave normal.
					if (Vector2.Angle(collisionNormal, concaveNormal) < 8f || Vector2.Angle(collisionNormal, concaveNormal) > 352f)
						return CurvedCollision(ball, concaveNormal, incomingVelocity, previousCurvedObject, out velocityResult, out recalculatePrediction);
				}
			}
		}

		// Without a joint this returns false, and Bounce leaves the ball's velocity untouched.
		if (joint != null)
		{
			// Calcular la velocidad rebotada
			velocityResult = PhysicsSimulation.CalculateBounceVelocity(collisionNormal, incomingVelocity, GetComponent<Collider2D>().sharedMaterial);
			recalculatePrediction = true;
			return true;
		}
		else
		{
			recalculatePrediction = true;
			velocityResult = new Vector2();
			return false;
		}
	}

	private bool CurvedCollision(Ball ball, Vector2 normal, Vector2 incomingVelocity, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
	{
		float incomingVelocityToNormalAngle = Vector2.Angle(normal, incomingVelocity);
		bool sameSegment = previousCurvedObject != null && (this == previousCurvedObject.Previous || this == previousCurvedObject.Next || previousCurvedObject == this);

		// Slides when the ball stays on this piece or a neighbour, or arrives roughly along the
		// surface (60 to 120 degrees from the normal). A steeper hit returns false, and no slide
		// velocity is set.
		if (sameSegment || (incomingVelocityToNormalAngle >= 60f && incomingVelocityToNormalAngle <= 120f))
		{
			// Calculate slide direction (no fixed direction)
			Vector2 slideDirection = Quaternion.AngleAxis(90.0f * Mathf.Sign(Vector3.Cross(normal, incomingVelocity).z), Vector3.forward) * normal;

			// Calculate slide friction depending on sharedMaterial (apply some sort of factor to tweak)
			float slideFriction = 1.0f - Mathf.Sqrt(GetComponent<Collider2D>().sharedMaterial.friction * 0.1f * (sameSegment ? 0 : 1));

			// The ball slide, doesnt disappear.
			velocityResult = slideDirection.normalized * incomingVelocity.magnitude * slideFriction;

			if (ball != null)
			{
				// If the ball has not been simulated, or at least not in a previous segment with a different curvature, it calculates its parameters to be able to simulate the motion
				if (!ball.simulated || ball.simulatedBounces < 1)
				{
					ball.simulated = true;
					ball.simulatedBounces = Mathf.Max (1, ball.simulatedBounces);

					ball.Collider.enabled = false;
					ball.RigidBody.isKinematic = true;

					ball.originSegmentPoint = ball.lastPosition;
					// Se le pone la última velocidad anterior a la simulación para aproximar un poco más el fenómeno en el cálculo
					ball.initialVelocity = ball.lastVelocity;
					ball.step = 0;
				}
			}

			// Prediction is only left alone while the ball keeps sliding along the same run of
			// pieces.
			recalculatePrediction = !sameSegment;
			return true;
		}

		recalculatePrediction = true;
		velocityResult = Vector2.zero;
		return false;
	}

	// Función virtual que alterará la posición de la bola cuando colisione
	public virtual bool BouncePositionModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out Vector2 positionResult)
	{
		positionResult = new Vector2();
		return false;
	}

	public virtual float BounceDelay()
	{
		return -1f;
	}

	// Función para colocar una capa de nieve de forma centralizada
	public void Cover(CoverType coverType, bool appearParticles = false, bool bend = true, Cover coverToDuplicate = null)
	{
		// Se checkea que no se vaya a replicar sin antes eliminar la ya existente. Checkea además que no haya hielo ni nieve antes de instanciar un nuevo prefab
		if ((cover != null) && (!cover.IsActive))
			DeleteCover();

		if ((cover == null) && canBeCovered)
		{
			// Null para error de que no hay ningún tipo de prefab para instaciar
			GameObject prefabToInstantiate = null;

			if (coverType == CoverType.SNOW)
				prefabToInstantiate = snowCoverPrefab;
			else if (coverType == CoverType.GRASS)
				prefabToInstantiate = grassCoverPrefab;
			else if (coverType == CoverType.HONEY)
				prefabToInstantiate = honeyCoverPrefab;

			if (prefabToInstantiate != null)
			{
				GameObject newCover = Instantiate(prefabToInstantiate, transform.position, transform.rotation) as GameObject;
				newCover.transform.parent = transform;
				newCover.transform.localScale = Vector3.one;

				cover = newCover.GetComponent<Cover>();
				cover.collisionableObject = this;
				// Goal objects get pink covers; all others get blue.
				cover.category = isGoal ? "pink" : "blue";

				if (Application.isPlaying && appearParticles && cover.appearParticles != null)
				{
					GameObject particles = Instantiate(cover.appearParticles, transform.position, cover.transform.rotation) as GameObject;
					particles.transform.SetParent(transform);
					// The particles are destroyed after 5 seconds.
					Destroy(particles, 5);
				}

				if (cover is GrassCover)
				{
					if (coverToDuplicate != null && coverToDuplicate is GrassCover)
					{
						Sprite[] stateSprites = (cover as GrassCover).stateSprites;
						(cover as GrassCover).stateSprites = new Sprite[(coverToDuplicate as GrassCover).stateSprites.Length];
						// Keeps the last N state sprites of the prefab, where N is the duplicate's
						// sprite count. With 4 prefab sprites and 2 in the duplicate, sprites 2
						// and 3 are kept.
						int difference = stateSprites.Length - (cover as GrassCover).stateSprites.Length;

						for (int i = 0; i < (cover as GrassCover).stateSprites.Length; ++i)
							(cover as GrassCover).stateSprites [i] = stateSprites [i + difference];
					}

					(cover as GrassCover).Init();
				}

				// Logic to rotate the snow when the platter is rotated this way
				else if (coverGravity)
				{
					// For a rotation between 90 and 270 degrees the cover is flipped 180 so it
					// stays on top.
					if (transform.rotation.eulerAngles.z > 90)
					{
						if (transform.rotation.eulerAngles.z < 270)
						{
							// Rotate the cover 180 degrees so it stays on top
							cover.transform.Rotate(0, 0, 180);
						}
					}
				}

				// Logic to bend the snow if the platter has a curve segment
				if (Curve != null && Index != null && bend)
					BendCover(cover);
				else
				{
					Transform coverGraphicTransform = cover.transform.GetChild(0);
					coverGraphicTransform.GetComponent<Renderer>().sortingLayerID = _renderer.sortingLayerID;
					// Grass draws two orders above the block; other covers draw one order above.
					if (coverType == CoverType.GRASS)
						coverGraphicTransform.GetComponent<Renderer>().sortingOrder = _renderer.sortingOrder + 2;
					else
						coverGraphicTransform.GetComponent<Renderer>().sortingOrder = _renderer.sortingOrder + 1;
				}
			}
			else
				Debug.LogError(gameObject.name + " " + transform.localPosition + " You have not defined a " + coverType.ToString() + " Cover prefab to instantiate.");
		}
		else
			Debug.LogError("Trying to cover a tile that is already covered");
	}

	public void DeleteCover()
	{
		// Hay que hacer el DestroyImmediate por si se modifica la nieve en el editor mientras no se esté dentro del niveleditor
		if (cover != null)
		{
			if (cover.gameObject != null)
			{
				// Destroy is not allowed in edit mode, so DestroyImmediate is used there.
				if (Application.isPlaying)
					Destroy(cover.gameObject);
				else
					DestroyImmediate(cover.gameObject);
			}

			cover = null;
		}

		// Restablecer como estaba la textura de esta platform
		_renderer.enabled = true;
	}

	public void BendCover(Cover cover)
	{
		if (cover is SnowCover)
		{
			GameObject coverChild = cover.gameObject;
			Transform coverGraphicTransform = coverChild.transform.GetChild(0);
			coverGraphicTransform.localPosition = new Vector3(0.002f, 0.013f, 0);
			Renderer coverGraphicRenderer = coverGraphicTransform.GetComponent<Renderer>();

			if (coverGraphicRenderer is SpriteRenderer)
			{
				(coverGraphicRenderer as SpriteRenderer).sprite = cover.curvedSprite;
				SplineUtils.Bend(coverGraphicTransform.gameObject, Curve.piecePoints[(int) Index]);
				// The renderer is read again after bending, so the sorting below applies to the
				// renderer the graphic has after Bend.
				coverGraphicRenderer = coverGraphicTransform.GetComponent<Renderer>();
			}

			if (_renderer == null)
				_renderer = GetComponent<Renderer>();

			coverGraphicRenderer.sortingLayerID = _renderer.sortingLayerID;
			coverGraphicRenderer.sortingOrder = _renderer.sortingOrder + 1;
		}
		else
		{
			Transform coverGraphicTransform = cover.transform.GetChild(0);
			SplineUtils.Bend(coverGraphicTransform.gameObject, Curve.piecePoints[(int) Index]);

			if (_renderer == null)
				_renderer = GetComponent<Renderer>();

			coverGraphicTransform.GetComponent<Renderer>().sortingLayerID = _renderer.sortingLayerID;
			coverGraphicTransform.GetComponent<Renderer>().sortingOrder = _renderer.sortingOrder + 1;
		}
	}

	// Cambia únicamente los colores del objeto, creando el script Cover correspondiente para que simule las capas
	public void CoverDummy(CoverType coverType, Cover coverToDuplicate = null)
	{
		// Se checkea que no se vaya a replicar sin antes eliminar la ya existente. Checkea además que no haya hielo ni nieve antes de instanciar un nuevo prefab
		if (cover != null)
			DeleteCover();

		if (cover == null)
		{
			Cover _cover = null;

			// These are bare cover components with no prefab graphics. The grass copy only gets an
			// empty sprite array the size of the duplicate's.
			switch (coverType)
			{
				case CoverType.SNOW:
				{
					_cover = new GameObject().AddComponent<SnowCover>();
					break;
				}

				case CoverType.GRASS:
				{
					_cover = new GameObject().AddComponent<GrassCover>();
					if (coverToDuplicate != null && coverToDuplicate is GrassCover)
						(_cover as GrassCover).stateSprites = new Sprite[(coverToDuplicate as GrassCover).stateSprites.Length];
					break;
				}

				case CoverType.HONEY:
				{
					_cover = new GameObject().AddComponent<HoneyCover>();
					break;
				}
			}

			if (_cover != null)
			{
				_cover.gameObject.name = "cover_" + coverType.ToString();
				_cover.transform.parent = transform;
				_cover.transform.localScale = Vector3.one;
				_cover.collisionableObject = this;
				cover = _cover;
			}
		}
		else
			Debug.LogError("Trying to cover a tile that is already covered");
	}

	// Logic for copying a Collisionable and storing its state in a Caretaker
	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		// Do not save inactive objects
		if (gameObject.activeSelf)
		{
			CollisionableObjectMemento memento = new CollisionableObjectMemento();

			// A sprite renderer saves its sprite, or its colour if it has none. A mesh renderer
			// saves its sprite, its tint and the _Diffuse texture.
			if (_spriteRenderer != null)
			{
				if (_spriteRenderer.sprite != null)
					memento.defaultSprite = _spriteRenderer.sprite;
				else
					memento.defaultColor = _spriteRenderer.color;
			}
			else if (_spriteMeshRenderer != null)
			{
				memento.defaultSprite = _spriteMeshRenderer.sprite;
				memento.defaultColor = _spriteMeshRenderer.tint;
				memento.defaultTexture = _renderer.material.GetTexture("_Diffuse");
			}

			memento.isCovered = IsCovered;
			memento.activateEffectCheck = activateEffectCheck;

			caretaker.AddMemento(this, memento);
		}
	}

	public override void RestoreFromMemento(Memento memento)
	{
		CollisionableObjectMemento collisionableMemento = memento as CollisionableObjectMemento;

		// A saved sprite wins over a saved texture. The colour is only restored on a sprite
		// renderer when neither a sprite nor a texture was saved.
		if (collisionableMemento.defaultSprite != null)
		{
			if (_spriteRenderer != null)
			{
				_spriteRenderer.sprite = collisionableMemento.defaultSprite;
			}
			else if (_spriteMeshRenderer != null)
			{
				_spriteMeshRenderer.sprite = collisionableMemento.defaultSprite;
			}
		}
		else if (collisionableMemento.defaultTexture != null)
		{
			_renderer.material.SetTexture("_Diffuse", collisionableMemento.defaultTexture);
		}
		else if (_spriteRenderer != null)
		{
			_spriteRenderer.color = collisionableMemento.defaultColor;
		}

		// A cover is only removed here, never recreated.
		if (!collisionableMemento.isCovered && this.IsCovered)
			DeleteCover();

		activateEffectCheck = collisionableMemento.activateEffectCheck;

		// The object is always reactivated here, since inactive objects are never saved.
		gameObject.SetActive(true);

		if (_renderer != null && !_renderer.gameObject.activeSelf)
			_renderer.gameObject.SetActive(true);
	}

	// Target some places that respawn
	public void Respawn(float waitTime = 0, float time = 1)
	{
		// Objects without a respawnSprite never respawn.
		if (respawnSprite == null)
			return;

		GameObject respawn = GameController.instance.GetPooledObject(GameController.instance.respawnPrefab);
		respawn.transform.position = transform.position;
		respawn.transform.rotation = transform.rotation;
		respawn.transform.localScale = transform.lossyScale;
		// The pooled object's own parent is kept and handed to RespawnSprite.
		Transform respawnParent = respawn.transform.parent;
		respawn.transform.parent = transform;

		if (!(bool) respawn.GetComponent<Renderer>())
			respawn.AddComponent<SpriteRenderer>();

		respawn.GetComponent<SpriteRenderer>().sprite = respawnSprite;

		MeshFilter meshFilter = _renderer.GetComponent<MeshFilter>();

		// Only circle_ pieces on a curve with a mesh get the respawn sprite bent to the curve.
		if (gameObject.name.StartsWith("circle_") && curve != null && meshFilter != null)
			SplineUtils.Bend(respawn, curve.piecePoints[index], meshFilter.mesh);

		respawn.GetComponent<RespawnSprite>().Respawn(waitTime, time, respawnParent);
	}
}
