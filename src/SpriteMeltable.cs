using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Heated piece: a melt overlay fades in over the sprite, water drips, then after a short delay
/// Melted runs.
/// </summary>
public class SpriteMeltable : Meltable
{
    public GameObject waterDropParticles;
    public Sprite meltSprite;
    public float semimeltedAlpha =  0.4f;
    public float delayToDisappear = 0.2f;
    
		private GameObject _currentWaterDropParticles;
    private Action onDisableCallback;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			StopAllCoroutines();
		}
    
    /// <summary>
    /// Only the first call while not burning starts a melt; later calls are ignored until StopMelt
    /// or a restore clears isBurning.
    /// </summary>
    public override void Melt(int heat, bool meltedByBall = true)
    {
        if (!isBurning)
        {
            isBurning = true;
						_meltedByBall = meltedByBall;

            EnableWaterDropParticles();

            StartCoroutine(MeltCoroutine(maxMeltPower, delayToDisappear, Melted));
        }
    }

		/// <summary>
		/// Coroutines cannot start on an inactive object, so that case tears down the particles
		/// directly. When active, origin and target are both 0, so the overlay stays transparent
		/// for meltTime before it is hidden.
		/// </summary>
		public override void StopMelt()
		{
	    if (gameObject.activeInHierarchy)
	    {
		    StartCoroutine(MeltCoroutine(0f, 0f, () =>
		    {
			    Destroy(_currentWaterDropParticles);
			    isBurning = false;
		    }));
	    }
			else if (_currentWaterDropParticles != null)
	    {
		    Destroy(_currentWaterDropParticles);
		    isBurning = false;				
	    }
		}
    
    private IEnumerator MeltCoroutine(float target, float delay, Action callback)
    {
        // Without a melt sprite nothing happens, including the callback, so Melted is never
        // reached through this path.
        if (meltSprite == null)
            yield break;

        yield return null;
        var elapsedTime = 0f;

        // Below medium quality there is no overlay, only the meltTime wait, which counts only
        // while physics runs.
        if (Singleton<AppConfig>.Instance.Quality >= QualityLevel.MEDIUM)
        {
            var meltSpriteObject = GameController.instance.GetPooledObject(GameController.instance.meltingPrefab);
            Renderer meltRenderer = null;
            SpriteMeshRenderer spriteMeshRenderer = null;
            
            if (meltSpriteObject != null)
            {
                meltSpriteObject.transform.position = transform.position;
                meltSpriteObject.transform.rotation = transform.rotation;
                meltSpriteObject.transform.localScale = transform.lossyScale;
                // Assigning parent keeps the world pose, so the overlay keeps the piece's world
                // size after it becomes a child.
                meltSpriteObject.transform.parent = transform;

                if (meltSpriteObject.GetComponent<Renderer>() == null)
                    meltSpriteObject.AddComponent<SpriteRenderer>();

                var meltSpriteObjectSpriteRenderer = meltSpriteObject.GetComponent<SpriteRenderer>();

                if (meltSpriteObjectSpriteRenderer != null)
                    meltSpriteObjectSpriteRenderer.sprite = meltSprite;

                try
								{
									// Curved "circle_" pieces get the overlay bent to their spline
									// segment. A failure is logged and the overlay stays flat.
									if (gameObject.name.StartsWith("circle_") && _collisionableObject.Curve != null && _collisionableObject.renderer.GetComponent<MeshFilter>() != null)
											SplineUtils.Bend(meltSpriteObject, _collisionableObject.Curve.piecePoints[_collisionableObject.Index.Value], _collisionableObject.renderer.GetComponent<MeshFilter>().mesh, _collisionableObject.renderer.GetComponent<SpriteMeshRenderer>().sprite);
                }
								catch (Exception e)
								{
									Debug.LogError("[SpriteMeltable] Error bending sprite meltable: " + e);
								}

								meltRenderer = meltSpriteObject.GetComponent<Renderer>();
								// One above the piece so the overlay draws on top of it.
								meltRenderer.sortingOrder = _collisionableObject.renderer.sortingOrder + 1;
								
                spriteMeshRenderer = meltSpriteObject.GetComponent<SpriteMeshRenderer>();
            }
            
            // Kept in a field so OnDisable can finish the melt if the coroutine is cut short.
            onDisableCallback = () =>
            {
	            var meltMeshFilter = meltSpriteObject != null ? meltSpriteObject.GetComponent<MeshFilter>() : null;

	            // Mesh parts are stripped only when the overlay took the mesh path.
	            if (meltRenderer != null && meltRenderer is MeshRenderer && spriteMeshRenderer != null && meltMeshFilter != null)
	            {
		            Destroy(spriteMeshRenderer);
		            Destroy(meltMeshFilter);
		            Destroy(meltRenderer);
	            }

                if (meltSpriteObject != null)
					        meltSpriteObject.SetActive(false);

                if (callback != null)
                    callback();
            };

            var origin = 0f;
            var value = 0f;

            while (elapsedTime < meltTime)
            {
                // Always fades up from 0. With a target of 1, halfway through meltTime the alpha
                // is 0.5.
                value = Mathf.SmoothStep(origin, target, elapsedTime / meltTime);

                if (meltRenderer != null && meltRenderer is SpriteRenderer)
                    (meltRenderer as SpriteRenderer).color = new Color(1f, 1f, 1f, value);
                else if (meltRenderer != null && meltRenderer is MeshRenderer && spriteMeshRenderer != null)
                    spriteMeshRenderer.tint = new Color(1f, 1f, 1f, value);

                yield return null;
                elapsedTime += Time.deltaTime;
            }
        }
        else
        {
            onDisableCallback = callback;

            while (elapsedTime < meltTime)
            {
							yield return null;
							
							if (!GameController.instance.PhysicsPaused)
								elapsedTime += Time.deltaTime;
            }
        }
        
        // The disappear delay also stops counting while physics is paused.
        elapsedTime = 0f;
        
        while (elapsedTime < delay)
        {
					yield return null;
					
					if (!GameController.instance.PhysicsPaused)
						elapsedTime += Time.deltaTime;
        }

        if (onDisableCallback != null)
        {
            onDisableCallback();
            // Cleared so OnDisable does not run the callback a second time.
            onDisableCallback = null;
        }
    }
    
    /// <summary>
    /// Stopping the coroutines drops any pending finish, so it runs here at once. A piece disabled
    /// mid-melt still ends melted.
    /// </summary>
    void OnDisable()
	{
		StopAllCoroutines();

		if(onDisableCallback != null)
        {
			onDisableCallback();
			onDisableCallback = null;
		}
	}
    
    void EnableWaterDropParticles()
    {
        if (Singleton<AppConfig>.Instance.Quality >= QualityLevel.MEDIUM)
        {
	        // Keeps at most one particle instance per piece.
	        if (_currentWaterDropParticles != null)
		        Destroy(_currentWaterDropParticles);
	        
	        if (waterDropParticles != null)
	        {
		        _currentWaterDropParticles = Instantiate(waterDropParticles) as GameObject;
		        _currentWaterDropParticles.transform.parent = transform;
		        _currentWaterDropParticles.transform.position = transform.position;
	        }
        }
    }
    
    

    public override void RestoreFromMemento(Memento memento)
    {
        // Cleared before the base restore so the restored piece can melt again.
        isBurning = false;

		    if (_currentWaterDropParticles != null)
			    Destroy(_currentWaterDropParticles);
        
				base.RestoreFromMemento(memento);
    }
}
