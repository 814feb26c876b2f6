using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Lookup of element data, loaded once by the static constructor from the GameElementsData text
/// resource. Every query below reads the two maps it fills.
/// </summary>
public static class GameElementsPrefabUtility
{
    private const string GAME_ELEMENTS_DATA_FILENAME = "GameElementsData";

    /// <summary>
    /// Each array holds [0] the prefab's short name, [1] its width as a float and [2] whether it
    /// can be curved. The accessors cast by these indices, so the order must not change.
    /// </summary>
    private static Dictionary<GameElement, object[]> dictionary = null;
    /// <summary>
    /// Maps a short prefab name to its full Resources path. If two entries share a short name, only
    /// the later path is kept.
    /// </summary>
    private static Dictionary<string, string> prefabsByName = null;

    static GameElementsPrefabUtility()
    {
        PopulateDictionary();
    }

    private static void PopulateDictionary()
    {
        // The JSON must be an object whose keys are GameElement member names.
        Dictionary<string, object> settings = MiniJSON.Json.Deserialize(Resources.Load<TextAsset>(GAME_ELEMENTS_DATA_FILENAME).text) as Dictionary<string, object>;

        dictionary = new Dictionary<GameElement, object[]>();
		prefabsByName = new Dictionary<string, string> ();

        foreach (GameElement element in Enum.GetValues(typeof(GameElement)))
        {
            if (settings.ContainsKey(element.ToString()))
            {
                Dictionary<string, object> properties = settings[element.ToString()] as Dictionary<string, object>;
				string name = (string)properties["name"];
				// The short name is the text after the last slash, so "Tiles/Wood" becomes "Wood".
				string prefabName = name.Contains("/") ? name.Substring(name.LastIndexOf("/") + 1) : name;
				if (name != null) 
				{
					prefabsByName[prefabName] = name;
					// MiniJSON returns numbers with a decimal point as double and whole numbers as
					// long. "width" must therefore be written with a decimal point for the double
					// unbox to succeed. A missing "curves" means false.
					object[] propertyArray = new object[3] { prefabName, (float)(double)properties["width"], properties.ContainsKey("curves") ? (bool)properties["curves"] : false };
					dictionary.Add(element, propertyArray);
				}
            }
            else
            {
                // Elements without data get no entry, so GetPrefab, GetWidth and CanBeCurved throw
                // KeyNotFoundException for them.
                Debug.LogWarning("Missing game element data for " + element.ToString() + " in GameElementsData.json");
            }
        }
    }

    public static GameObject GetPrefab(GameElement gameElement)
    {
        return Resources.Load(prefabsByName[(string)dictionary[gameElement][0]]) as GameObject;
    }

    public static float GetWidth(GameElement gameElement)
    {
        return (float)dictionary[gameElement][1];
    }

    public static bool CanBeCurved(GameElement gameElement)
    {
        return (bool)dictionary[gameElement][2];
    }

    public static GameElement PrefabToEnum(GameObject prefab)
    {
        foreach (KeyValuePair<GameElement, object[]> entry in dictionary)
        {
            // Matches by short name only. When nothing matches, BALL_BLUE is returned, so callers
            // cannot tell an unknown object from a blue ball.
            if ((string)entry.Value[0] == prefab.name)
            {
                return entry.Key;
            }
        }
        return GameElement.BALL_BLUE;
    }

	public static GameObject GetPrefab(string gameElementName)
	{
		// Unlike the enum overload, an unknown name yields null instead of throwing.
		GameObject prefab = null;

		if (prefabsByName.ContainsKey (gameElementName)) 
		{
			prefab = Resources.Load(prefabsByName[gameElementName]) as GameObject;
		}

		return prefab;
	}

    public static GameObject RetrieveOriginalPrefab(GameObject obj)
    {
        // Returns null when the cleaned name is not a registered short name. FixPrefabs and
        // Substitute rely on this to skip objects that are not level elements.
        return GetPrefab(obj.CleanName().name);
    }

    public static GameObject GetIceCoveredPrefab(GameObject obj)
    {
        // Returns null when no "_ice" variant is registered for this element.
        return GetPrefab(obj.CleanName().name + "_ice");
    }

    // Instantiate the original version of a prefab, usually the red/normal version.
    public static GameObject InstantiateOriginalPrefab(GameObject obj, bool dummy)
	{
        // Unregistered objects yield null, which makes Substitute leave them untouched.
        GameObject original = RetrieveOriginalPrefab(obj);
        if (original == null)
        {
            return null;
        }

        GameObject copy;
        if (dummy)
        {
            // A dummy is an empty object carrying only the component types Substitute looks up.
            // They are added disabled and with default values, so no physics or behaviour runs.
            copy = new GameObject();
            CollisionableObject col = original.GetComponent<CollisionableObject>();
            if (col != null)
            {
                (copy.AddComponent(col.GetType()) as MonoBehaviour).enabled = false;
            }
            PinPivot pin = original.GetComponent<PinPivot>();
            if (pin != null)
            {
                (copy.AddComponent(pin.GetType()) as MonoBehaviour).enabled = false;
            }
            PhysicsObject phy = original.GetComponent<PhysicsObject>();
            if (phy != null)
            {
                (copy.AddComponent(phy.GetType()) as MonoBehaviour).enabled = false;
            }
            ShapeObject shape = original.GetComponent<ShapeObject>();
            if (shape != null)
            {
                (copy.AddComponent(shape.GetType()) as MonoBehaviour).enabled = false;
            }
        }
        else
        {
            copy = GameObject.Instantiate(original);
        }
        // Uses the prefab's name without "(Clone)" so the copy can be resolved back to its prefab
        // later.
        copy.name = original.name;

        return copy;
	}
    
    // Returns true if there's any name changed in any Level Editor prefab instance.
    // Used only in editor to fix names.
	public static bool CheckWrongObjectNames()
	{
        // Only objects under the "Level"-tagged root are checked. Without such a root the result
        // is false.
        GameObject levelRoot = GameObject.FindGameObjectWithTag("Level");
        GameObject obj;
        bool nameChanged = false;
        if (levelRoot != null)
        {
            // The list includes the root itself, hence the root checks below.
            List<Transform> allChildren = new List<Transform>(levelRoot.GetComponentsInChildren<Transform>());
            List<Transform> unchangedChildren = new List<Transform>(allChildren);

            // First delete all recognized prefabs from the list.
            foreach (Transform child in allChildren)
            {
                obj = child.gameObject;
                if (obj != levelRoot.gameObject && obj != null &&
                    RetrieveOriginalPrefab(obj) != null)
                {
                    // A recognised element's descendants belong to it and are not checked on their
                    // own.
                    unchangedChildren.Remove(child);
                    foreach (Transform subChild in obj.GetComponentsInChildren<Transform>())
                    {
                        unchangedChildren.Remove(subChild);
                    }
                }
            }

            // Then all that remains are objects to be deleted or marked as wrong objects.
            foreach (Transform child in unchangedChildren)
            {
                obj = child.gameObject;
                // Objects holding only a Transform are plain containers, and spline or movement
                // hosts are not elements, so neither kind is reported.
                if (obj != levelRoot.gameObject && obj != null &&
                    RetrieveOriginalPrefab(obj) == null && obj.GetComponents<Component>().Length > 1 &&
                    obj.GetComponent<Spline>() == null && obj.GetComponent<SplineBase>() == null &&
                    obj.GetComponent<Movement>() == null)
                {
                    nameChanged = true;
                    Debug.LogError("Prefab name changed: " + obj.name, obj);
                }
            }
        }
        return nameChanged;
	}

	// destroyOld = true if the objects of the old version have to be removed from the scene
	// dummy = true if the instances will be non-functional (no collisions, no scripts), exclusively to be seen in the editor
	public static void FixPrefabs(TilesToBend tilesToBend = null, bool destroyOld = true, bool dummy = false, bool bendTiles = true)
	{
        // Order matters. Icicle owners, pins and portals are replaced before the rest so
        // references to them can be rewired to the new instances. Each handled object is removed
        // from allControl so it is not replaced twice.
        GameObject levelRoot = GameObject.FindGameObjectWithTag("Level");
        if (dummy && levelRoot != null)
        {
            // Destroy inactive objects in editing mode.
            Transform[] inactive = levelRoot.GetComponentsInChildren<Transform>(true);
            foreach (Transform trans in inactive)
            {
                if (trans != null && !trans.gameObject.activeSelf)
                {
                    GameObject.DestroyImmediate(trans.gameObject);
                }
            }
        }

        // Snapshot of every active object in the scene, not only those under the level root.
        List<GameObject> all = new List<GameObject>(GameObject.FindObjectsOfType<GameObject>());
        List<GameObject> allControl = new List<GameObject>(all);
        Dictionary<MortalObject, List<Icicle>> icicles = new Dictionary<MortalObject, List<Icicle>>();

        // Fix Icicles first.
        foreach (Icicle icicles2 in GameObject.FindObjectsOfType<Icicle>())
        {
            if (icicles2.parent != null)
            {
                if (!icicles.ContainsKey(icicles2.parent))
                {
                    icicles.Add(icicles2.parent, new List<Icicle>());
                }
                icicles[icicles2.parent].Add(icicles2);
            }
        }

        // Icicles stay in allControl and are replaced in the last pass, where Substitute copies
        // their parent field. They must therefore point at the new owner first.
        foreach (KeyValuePair<MortalObject, List<Icicle>> entry in icicles)
        {
            allControl.Remove(entry.Key.gameObject);
            GameObject parent = Substitute(entry.Key.gameObject, InstantiateOriginalPrefab(entry.Key.gameObject, dummy), tilesToBend, destroyOld, dummy, bendTiles);
            MortalObject mortal = parent.GetComponent<MortalObject>();
            foreach (Icicle icicle in entry.Value)
            {
                icicle.parent = mortal;
            }
        }

        // First fix PinPivot prefabs and reinstantiate children
        PinPivot[] pinArray = GameObject.FindObjectsOfType<PinPivot>();
        foreach (PinPivot pin in pinArray)
        {
            allControl.Remove(pin.gameObject);
            if (pin.pinCentre != null)
            {
                allControl.Remove(pin.pinCentre.gameObject);
            }

            // Read before Substitute because the old pin may be destroyed.
            float rotationDrag = pin.rotationDrag;
            PinPivot.PinLayer layer = pin.layer;

            List<Transform> childList = new List<Transform>();
            // Counting down keeps indices valid while SetParent(null) removes children. Detached
            // children survive destruction of the old pin and are then put under the new one. They
            // remain in allControl, so the last pass replaces them in place under the new pin.
            for (int i = pin.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = pin.transform.GetChild(i);
                // Don't get yourself, and don't get the center, which will be taken care later by PinPivot
                if (child.gameObject != pin.gameObject && (pin.pinCentre == null || child.gameObject != pin.pinCentre.gameObject))
                {
                    childList.Add(child);
                    child.SetParent(null);
                }
            }

            GameObject parent = Substitute(pin.gameObject, InstantiateOriginalPrefab(pin.gameObject, dummy), tilesToBend, destroyOld, dummy, bendTiles);
            parent.GetComponent<PinPivot>().rotationDrag = rotationDrag;
            parent.GetComponent<PinPivot>().layer = layer;
            foreach (Transform child in childList)
            {
                child.SetParent(parent.transform);
            }
        }

        // Now fix portal prefabs, saving the portals linked and reinstantiate the portals with their reference to the counterpart instances.
        Dictionary<int, PortalObject> newPortals = new Dictionary<int, PortalObject>();
		Dictionary<int, List<float[]>> portalConfigs = new Dictionary<int, List<float[]>> ();

        PortalObject[] portals = GameObject.FindObjectsOfType<PortalObject>();
        foreach (PortalObject portal in portals)
        {
			portal.InitLegacy ();

            allControl.Remove(portal.gameObject);

			// De-serialize portals configs
			List<float[]> serPortalConfigs = new List<float[]> ();
			foreach (PortalObjectConfig config in portal._portalConfigs) {
				if (config.portal != null) {
					serPortalConfigs.Add (new float[] { config.portal.GetInstanceID(), config.weight });
				}
			}

            int origId = portal.GetInstanceID();
            // The old portal is only deactivated here so its links can still be resolved by
            // instance id. newPortals maps old ids to the new portals.
            PortalObject newPortal = Substitute(portal.gameObject, InstantiateOriginalPrefab(portal.gameObject, dummy), tilesToBend, false, dummy, bendTiles).GetComponent<PortalObject>();

            newPortals[origId] = newPortal;
			portalConfigs [newPortal.GetInstanceID ()] = serPortalConfigs;

            // We cannot set the references until all prefabs have been instantiated

            // We're not destroying the original prefab until we set the new references
        }

        // Once all the portals are instanciated, link each one with its counterpart
        foreach (PortalObject portal in GameObject.FindObjectsOfType<PortalObject>())
        {
			List<PortalObjectConfig> newConfigs = new List<PortalObjectConfig> ();
			foreach (float[] serPortalConfig in portalConfigs[portal.GetInstanceID()]) {
				// Links to portals that were not replaced are dropped.
				if (newPortals.ContainsKey((int) serPortalConfig [0])) {
					newConfigs.Add (new PortalObjectConfig (newPortals [(int)serPortalConfig [0]], serPortalConfig [1]));
				}
			}
			portal._portalConfigs = newConfigs;
        }

        // Destroy old portals
        if (destroyOld)
        {
            // Without destroyOld the old portals stay in the scene, inactive.
            foreach (PortalObject portal in portals)
            {
                GameObject.DestroyImmediate(portal.gameObject);
            }
        }
			
        // Finally the rest of the objects
        all = allControl;
        // Objects destroyed in earlier passes, including children of destroyed objects, now
        // compare equal to null.
        foreach (GameObject obj in all)
        {
            if (obj != null)
            {
                Substitute(obj, InstantiateOriginalPrefab(obj, dummy), tilesToBend, destroyOld, dummy, bendTiles);
            }
        }

        if (dummy && levelRoot != null)
        {
            // Destroy generic containers.
            GameObject obj;
            // Only active objects are visited here.
            Transform[] all2 = levelRoot.GetComponentsInChildren<Transform>();
            foreach (Transform child in all2)
            {
                obj = child.gameObject;
                // In dummy mode, unregistered objects with nothing but a Transform are flattened.
                // Their children move up to their parent and the container is removed.
                if (obj != levelRoot.gameObject && obj != null &&
                    RetrieveOriginalPrefab(obj) == null && obj.GetComponents<Component>().Length <= 1)
                {
                    // Counting down keeps indices valid while children leave.
                    for (int i = obj.transform.childCount - 1; i >= 0; i--)
                    {
                        obj.transform.GetChild(i).SetParent(obj.transform.parent);
                    }
                    GameObject.DestroyImmediate(obj.gameObject);
                }
            }
        }
	}

	public static GameObject InstantiateAndSubstitute(GameObject oldGameObject, GameObject newPrefab, TilesToBend tilesToBend = null, bool destroyOld = true, bool isDummy = false, bool bendTiles = true)
	{
		if (oldGameObject == null || newPrefab == null)
		{
			return null;
		}
		
		GameObject newGameObject = null;

		newGameObject = GameObject.Instantiate(newPrefab) as GameObject;
		if (newGameObject != null)
		{
			// Strips Unity's "(Clone)" suffix so the name matches a registered prefab name.
			string cleanedName = newGameObject.name.Replace("(Clone)", string.Empty);
			newGameObject.name = cleanedName;

			newGameObject = Substitute(oldGameObject, newGameObject, tilesToBend, destroyOld, isDummy, bendTiles);
		}
		else
		{
			Debug.Log("Could not instantiate prefab " + oldGameObject);
		}
		
		return newGameObject;
	}

	public static GameObject Substitute(GameObject oldGameObject, GameObject newGameObject, TilesToBend tilesToBend = null, bool destroyOld = true, bool isDummy = false, bool bendTiles = true)
	{
        if (oldGameObject == null || newGameObject == null)
        {
            return null;
        }

        // The parent is set first so the local rotation and scale below are in the same parent
        // space as the old object's.
        newGameObject.transform.parent = oldGameObject.transform.parent;
        // The Vector2 cast drops z, so a position of (3, 2, 5) becomes (3, 2, 0).
        newGameObject.transform.position = (Vector2)oldGameObject.transform.position;
		newGameObject.transform.localRotation = oldGameObject.transform.localRotation;
		newGameObject.transform.localScale = oldGameObject.transform.localScale;

        // Unrecognised objects map to BALL_BLUE here and so also get their rotation reset below.
        GameObject originalPrefab = RetrieveOriginalPrefab(newGameObject);
        GameElement element = originalPrefab != null ? PrefabToEnum(originalPrefab) : GameElement.BALL_BLUE;
		if (element == GameElement.BOUNCER || element == GameElement.ICE_SPIKE)
		{
			newGameObject.transform.localScale = oldGameObject.transform.localScale;
		}
		if (element == GameElement.BALL_BLUE ||
			element == GameElement.BALL_BLUE_ICE ||
			element == GameElement.BALL_CANVAS ||
			element == GameElement.BALL_GOAL ||
			element == GameElement.BALL_GOAL_ICE ||
			element == GameElement.BALL_STONE ||
			element == GameElement.BALL_WOOD)
		{
			// Balls always start unrotated, whatever the old object's rotation.
			newGameObject.transform.rotation = Quaternion.identity;
		}
		
		CollisionableObject fromCollideable = oldGameObject.GetComponent<CollisionableObject>();
		CollisionableObject toCollideable = newGameObject.GetComponent<CollisionableObject>();
		if (fromCollideable != null && toCollideable != null)
		{
			fromCollideable.InitializeRenderers();
			toCollideable.InitializeRenderers();

			toCollideable.Curve = fromCollideable.Curve;
			toCollideable.Index = fromCollideable.Index;
			if (toCollideable.Curve != null && toCollideable.Curve.bezierCurves.Count > 0)
			{
                // Index must have a value whenever the curve has Bezier curves. The piece point
                // now refers to the new piece instead of the one being replaced.
                toCollideable.Curve.piecePoints[toCollideable.Index.Value].piece = toCollideable;
				// Dummies and elements whose data lacks "curves" keep their straight shape.
				if (bendTiles && !isDummy && CanBeCurved(element))
				{
					SplineUtils.Bend(toCollideable.gameObject, toCollideable.Curve.piecePoints[toCollideable.Index.Value]);
					toCollideable.InitializeRenderers();
				}
			}

			if (fromCollideable.joint != null && fromCollideable.joint is FixedJoint2D)
			{
				// For fixed-joint pieces, the new object goes under the old renderer's parent and
				// the old renderer is hidden.
				newGameObject.transform.parent = fromCollideable.renderer.transform.parent;
				fromCollideable.renderer.gameObject.SetActive(false);
				toCollideable.joint = toCollideable.gameObject.AddComponent<FixedJoint2D>(fromCollideable.joint as FixedJoint2D);
				
				Rigidbody2D fromRigidBody = fromCollideable.GetComponent<Rigidbody2D>();
				foreach (Rigidbody2D toRigidBody in toCollideable.GetComponentsInChildren<Rigidbody2D>())
				{
					// Kinematic state is copied only to the root body. Gravity, drag and layer go
					// to every body under the new piece.
					if (toRigidBody.gameObject == toCollideable.gameObject)
					{
						toRigidBody.isKinematic = fromRigidBody.isKinematic;
					}
					toRigidBody.gravityScale = fromRigidBody.gravityScale;
					toRigidBody.drag = fromRigidBody.drag;
					toRigidBody.angularDrag = fromRigidBody.angularDrag;
					toRigidBody.gameObject.layer = fromCollideable.gameObject.layer;
				}
				
				toCollideable.SetRenderers();
			}

			toCollideable.coverGravity = fromCollideable.coverGravity;
			// Only snow, grass and honey covers are reapplied; any other cover is not carried
			// over. Only the grass cover receives the old cover object.
			if (fromCollideable.IsCovered)
			{
                if (fromCollideable.cover is SnowCover)
                {
                    if (isDummy)
                    {
                        toCollideable.CoverDummy(CoverType.SNOW);
                    }
                    else
                    {
                        toCollideable.Cover(CoverType.SNOW, false, bendTiles);
                    }
                }
                else if (fromCollideable.cover is GrassCover)
                {
                    if (isDummy)
                    {
                        toCollideable.CoverDummy(CoverType.GRASS, fromCollideable.cover);
                    }
                    else
                    {
                        toCollideable.Cover(CoverType.GRASS, false, bendTiles, fromCollideable.cover);
                    }
                }
                else if (fromCollideable.cover is HoneyCover)
                {
                    if (isDummy)
                    {
                        toCollideable.CoverDummy(CoverType.HONEY);
                    }
                    else
                    {
                        toCollideable.Cover(CoverType.HONEY, false, bendTiles);
                    }
                }
			}

			// This block and the special-property blocks below cast the old component to the new
			// one's type. Old and new must share that type, otherwise the cast gives null.
			if (toCollideable is Icicle)
			{
				(toCollideable as Icicle).parent = (fromCollideable as Icicle).parent;
			}

			// SPECIAL PROPERTIES
			if (toCollideable is SunflowerObject)
			{
				(toCollideable as SunflowerObject).explodeWhileOpened = (fromCollideable as SunflowerObject).explodeWhileOpened;
				(toCollideable as SunflowerObject).state = (fromCollideable as SunflowerObject).state;
			}
			
			// SPECIAL PROPERTIES
			if (toCollideable is HoneyComb)
			{
				(toCollideable as HoneyComb).beesNumber = (fromCollideable as HoneyComb).beesNumber;
				(toCollideable as HoneyComb).honeyByBees = (fromCollideable as HoneyComb).honeyByBees;
			}
			
			// SPECIAL PROPERTIES
			if (toCollideable is WindowObject)
			{
				(toCollideable as WindowObject).effectRange = (fromCollideable as WindowObject).effectRange;
				(toCollideable as WindowObject).tilesToCover = (fromCollideable as WindowObject).tilesToCover;
				(toCollideable as WindowObject).snowIceRatio = (fromCollideable as WindowObject).snowIceRatio;
				(toCollideable as WindowObject).tilesToGenerate = (fromCollideable as WindowObject).tilesToGenerate;
				(toCollideable as WindowObject).generationProbability = (fromCollideable as WindowObject).generationProbability;
			}

			// SURPRISE BOX
			if (toCollideable is SurpriseBox)
			{
				SurpriseBox toSurprise = toCollideable as SurpriseBox;
				// Candidates supplied by the prefab are removed, or a "RandomElements" container
				// is created, so only the old object's candidates end up under the new box.
				if (toSurprise.randomElementsParent != null)
				{
					// Destroy any pre-existant SurpriseBoxCandidate and reference it to this new parent

					for (int i = toSurprise.randomElementsParent.childCount - 1; i >= 0; i--)
					{
						GameObject.DestroyImmediate(toSurprise.randomElementsParent.GetChild(i).gameObject);
					}
				}
				else
				{
					toSurprise.randomElementsParent = (new GameObject()).transform;
					toSurprise.randomElementsParent.name = "RandomElements";
					toSurprise.randomElementsParent.parent = newGameObject.transform;
					toSurprise.randomElementsParent.localPosition = Vector3.zero;
				}

				// Move candidates to the new element
				
				foreach (SurpriseBoxCandidate candidate in oldGameObject.GetComponentsInChildren<SurpriseBoxCandidate>())
				{
					// SetParent keeps the world position, so zeroing localPosition first puts each
					// candidate on its previous parent's origin.
					candidate.transform.localPosition = Vector3.zero;
					candidate.transform.SetParent(toSurprise.randomElementsParent);
				}
			}

			// SPECIAL PROPERTIES
			if (toCollideable is BallDoublerObject)
			{
				(toCollideable as BallDoublerObject).exitAngles = (fromCollideable as BallDoublerObject).exitAngles;
			}

			// SPECIAL PROPERTIES
			if (toCollideable is PortalObject)
			{
				(toCollideable as PortalObject)._portalKeys = (fromCollideable as PortalObject)._portalKeys;
				(toCollideable as PortalObject)._portalValues = (fromCollideable as PortalObject)._portalValues;
				(toCollideable as PortalObject)._portalConfigs = (fromCollideable as PortalObject)._portalConfigs;
			}
			
			if (tilesToBend != null)
			{
				// Only pieces already in the list are swapped in, and the new one is appended at
				// the end.
				if (tilesToBend.tileList.Remove(fromCollideable))
				{
					tilesToBend.tileList.Add(toCollideable);
				}
			}
		}

        ShapeObject fromShape = oldGameObject.GetComponent<ShapeObject>();
        ShapeObject toShape = newGameObject.GetComponent<ShapeObject>();
        if (fromShape != null && toShape != null)
        {
            // Destroy any pre-existant ShapeCandidate and reference it to this new parent
            if (toShape.randomPositionsParent != null)
            {
                // The container is reactivated so the candidates moved under it are active.
                toShape.randomPositionsParent.SetActive(true);
                for (int i = toShape.randomPositionsParent.transform.childCount - 1; i >= 0; i--)
                {
                    GameObject.DestroyImmediate(toShape.randomPositionsParent.transform.GetChild(i).gameObject);
                }
            }
            else
            {
                toShape.randomPositionsParent = new GameObject();
                toShape.randomPositionsParent.name = "RandomPlaces";
                toShape.randomPositionsParent.transform.parent = newGameObject.transform;
                toShape.randomPositionsParent.transform.localPosition = Vector3.zero;
            }

            // Move candidates to the new element
            foreach (ShapeCandidate candidate in fromShape.GetComponentsInChildren<ShapeCandidate>())
            {
                // Inactive candidates are not moved and go away with the old object when it is
                // destroyed.
                if (candidate.gameObject.activeInHierarchy)
                {
                    candidate.transform.SetParent(toShape.randomPositionsParent.transform);
                    if (isDummy && candidate.transform.childCount > 0)
                    {
                        // Dummies drop each candidate's first child.
                        GameObject.DestroyImmediate(candidate.transform.GetChild(0).gameObject);
                    }
                }
            }
        }
		
		// Clone Movement components
		Movement[] movements = oldGameObject.GetComponents<Movement>();
		foreach (Movement fromMovement in movements)
		{
            // Disabled movements are not carried over, and only the four listed subtypes are.
            if (!fromMovement.enabled)
            {
                continue;
            }

            if (fromMovement is LinearMovement)
            {
                LinearMovement toMovement = newGameObject.AddComponent(fromMovement as LinearMovement) as LinearMovement;
            }
            else if (fromMovement is RotationMovement)
            {
                RotationMovement toMovement = newGameObject.AddComponent(fromMovement as RotationMovement) as RotationMovement;
            }
            else if (fromMovement is SwingMovement)
            {
                SwingMovement toMovement = newGameObject.AddComponent(fromMovement as SwingMovement) as SwingMovement;
            }
            else if (fromMovement is SplineMovement)
            {
                SplineMovement toMovement = newGameObject.AddComponent(fromMovement as SplineMovement) as SplineMovement;
            }
		}

		// Clone Candidates components
		Candidate[] candidates = oldGameObject.GetComponents<Candidate>();
		foreach (Candidate fromCandidate in candidates)
		{
			// Candidates are carried over whether enabled or not.
			if (fromCandidate is GoalCandidate)
			{
				GoalCandidate toCandidate = newGameObject.AddComponent(fromCandidate as GoalCandidate) as GoalCandidate;
			}
			else if (fromCandidate is SnowgieCandidate)
			{
				SnowgieCandidate toCandidate = newGameObject.AddComponent(fromCandidate as SnowgieCandidate) as SnowgieCandidate;
			}
			else if (fromCandidate is HoneyCandidate)
			{
				HoneyCandidate toCandidate = newGameObject.AddComponent(fromCandidate as HoneyCandidate) as HoneyCandidate;
			}
			else if (fromCandidate is ShapeCandidate)
			{
				ShapeCandidate toCandidate = newGameObject.AddComponent(fromCandidate as ShapeCandidate) as ShapeCandidate;
			}
			else if (fromCandidate is SurpriseBoxCandidate)
			{
				SurpriseBoxCandidate toCandidate = newGameObject.AddComponent(fromCandidate as SurpriseBoxCandidate) as SurpriseBoxCandidate;
			}
		}

        // Clone DDAs components
        DynamicDifficultyElement[] ddas = oldGameObject.GetComponents<DynamicDifficultyElement>();
        // Every DynamicDifficultyElement and DynamicTileMaterial is carried over, enabled or not.
        foreach (DynamicDifficultyElement fromDda in ddas)
        {
            newGameObject.AddComponent(fromDda);
        }

        // Clone DTM component
        DynamicTileMaterial[] dtms = oldGameObject.GetComponents<DynamicTileMaterial>();
        foreach (DynamicTileMaterial fromDtm in dtms)
        {
            newGameObject.AddComponent(fromDtm);
        }

		// Without destroyOld the old object stays in the scene, inactive, under its original
		// parent.
		if (destroyOld)
		{
			GameObject.DestroyImmediate(oldGameObject);
		}
		else
		{
			oldGameObject.SetActive(false);
		}

		return newGameObject;
	}
}
