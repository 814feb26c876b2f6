using System;
using System.Collections;
using UnityEngine;

public class CanvasObject : NoScoreUnbreakableObject
{
    [NonSerialized]
    public int id;
    public GameObject splashObject;
    public GameObject paintTrailParticles;

    protected const float POWER_FACTOR = 0.4f;

    protected PaintSplash currentSplash;
    private static int lastId = 0;

    public bool IsPainted
    {
        get;
        private set;
    }
    public PaintColor PaintedColor
    {
        get;
        private set;
    }

    /// <summary>
    /// Gives the tile a runtime id and, for sprite tiles, swaps the SpriteRenderer for a mesh that
    /// carries that id. Runs as a coroutine because the swap has to wait a frame.
    /// </summary>
    public IEnumerator Init()
    {
        // Ids are shared across all canvases and cycle 0..400, wrapping after 400, so two tiles
        // can share an id once more than 401 have been initialised.
        id = lastId;
        if (lastId > 399)
        {
            lastId = 0;
        }
        else
        {
            lastId++;
        }
        if (_spriteMeshRenderer != null)
        {
            // Tiles that already use a mesh only get the id written into their existing mesh.
            GenerateMaskableMesh(GetComponent<MeshFilter>().mesh, id);
        }
        else
        {
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
            }
            // Read the sprite settings now, because the SpriteRenderer is destroyed below.
            Sprite sprite = _spriteRenderer.sprite;
            Color color = _spriteRenderer.color;
            Material material = _spriteRenderer.sharedMaterial;
            int layerId = _spriteRenderer.sortingLayerID;
            int orderInLayer = _spriteRenderer.sortingOrder;
            Mesh mesh = GenerateMaskableMesh(SpriteMeshRenderer.GetSpriteMesh(_spriteRenderer.sprite, false), id);
            // Destroy is deferred to the end of the frame, and Unity refuses a second Renderer on
            // the same GameObject. Wait until the SpriteRenderer is really gone before adding the
            // MeshRenderer.
            Destroy(_spriteRenderer);
            while (_spriteRenderer != null)
            {
                yield return null;
            }

            gameObject.AddComponent<MeshFilter>().mesh = mesh;
            _renderer = gameObject.AddComponent<MeshRenderer>();
            _renderer.material = material;
            SpriteMeshRenderer spriteMeshRenderer = gameObject.AddComponent<SpriteMeshRenderer>();
            spriteMeshRenderer.sprite = sprite;
            spriteMeshRenderer.tint = color;
            spriteMeshRenderer.layerId = layerId;
            spriteMeshRenderer.orderInLayer = orderInLayer;
        }
    }

    public override void Bounce(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction)
    {
        // Ignore hits that land inside the cover's range, and repeat contacts from the ball's
        // previous curved object.
        if ((!IsCovered || !cover.HitInRange(contactPoint)) && ball.previousCurvedObject != this)
        {
            if (ball.IsPainted || IsPainted)
            {
                // Also runs for an unpainted ball on an already painted tile; Paint does nothing
                // when the ball has no colour.
                Paint(ball, contactPoint, collisionNormal);
            }
            else
            {
                Hit(ball, contactPoint, incomingVelocity, 0);
            }
        }
        base.Bounce(ball, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
    }

    /// <summary>
    /// Writes the tile id into every vertex's uv2.x as id/1000 + 0.1 (id 42 gives 0.142, id 400
    /// gives 0.5). The same id goes to the splash through SetId.
    /// </summary>
    public static Mesh GenerateMaskableMesh(Mesh mesh, int id)
    {
        Vector2[] uv2 = new Vector2[mesh.vertices.Length];
        Vector4[] tangents = new Vector4[mesh.vertices.Length];
        for (int i = 0; i < mesh.vertices.Length; i++)
        {
            uv2[i] = new Vector2((float)id / 1000 + 0.1f, 0);
            tangents[i] = new Vector4(1, 0, 0, 1);
        }
        mesh.uv2 = uv2;
        mesh.tangents = tangents;
        return mesh;
    }

    public void Paint(Ball ball, Vector2 contactPoint, Vector2 collisionNormal)
    {
        if (ball.PaintedColor != null)
        {
            // Impact power is sqrt(speed) * 0.4 * |cos(angle to normal)|. A head-on hit at speed 4
            // gives 2 * 0.4 * 1 = 0.8; at 45° it gives about 0.57.
            float power = Mathf.Sqrt(ball.lastVelocity.magnitude) * POWER_FACTOR * Mathf.Abs(Vector2.Dot(collisionNormal, ball.lastVelocity.normalized));
            // Must be computed before PaintedColor is overwritten below, otherwise a colour change
            // would never renew the splash.
            bool renewSplash = currentSplash == null || (currentSplash != null && (currentSplash.power < power || ball.PaintedColor != PaintedColor));

            // Report and fly particles only when the colour actually changes, so repeat hits in
            // the same colour don't count again for the goals.
            if (!IsPainted || ball.PaintedColor != PaintedColor)
            {
                PaintedColor = (PaintColor)ball.PaintedColor;
                IsPainted = true;
                Messenger.Broadcast<CollisionableObject, Ball, PaintColor>("TileColored", this, ball, PaintedColor);
                if (AppConfig.Instance.Quality != QualityLevel.LOW && paintTrailParticles != null)
                {
                    GameObject trail = GameController.instance.GetPooledObject(paintTrailParticles);
                    if (trail == null)
                    {
                        trail = (GameObject)GameObject.Instantiate(paintTrailParticles);
                    }
                    trail.transform.position = transform.position;
                    TravellingParticles travellingParticlesScript = trail.GetComponent<TravellingParticles>();

                    if (travellingParticlesScript != null)
                    {
                        Vector3 targetPosition;
                        switch (PaintedColor)
                        {
                            case PaintColor.GREEN:
                                targetPosition = GameController.instance.goalContainer.color1Text.transform.position;
                                break;
                            case PaintColor.RED:
                                targetPosition = GameController.instance.goalContainer.color2Text.transform.position;
                                break;
                            case PaintColor.PURPLE:
                                targetPosition = GameController.instance.goalContainer.color3Text.transform.position;
                                break;
                            case PaintColor.YELLOW:
                                targetPosition = GameController.instance.goalContainer.color4Text.transform.position;
                                break;
                            // Unlisted colours fly to the first goal counter.
                            default:
                                targetPosition = GameController.instance.goalContainer.color1Text.transform.position;
                                break;
                        }

                        Renderer[] pSystem = travellingParticlesScript.GetComponentsInChildren<Renderer>();
                        for (int i = 0; i < pSystem.Length; i++)
                        {
                            // Reading .material gives each renderer its own material copy, so
                            // tinting a pooled trail leaves the shared asset untouched.
                            pSystem[i].material.color = PaintBucket.GetTintColor(PaintedColor);
                        }
                        travellingParticlesScript.Travel(transform.position, targetPosition);
                    }
                }
            }

            if (renewSplash)
            {
                if (currentSplash != null)
                {
                    currentSplash.Die(1);
                }
                Vector3 offset = Vector3.zero;
                // Circle canvases snap the splash to the nearest of four local axes, 0.2 units
                // from the centre. Other tiles place it at the contact point.
                if (name.Contains("circle_canvas"))
                {
                    if(Vector2.Angle(transform.up, collisionNormal) < 45)
                    {
                        offset = transform.up;
                    }
                    else if(Vector2.Angle(transform.right, collisionNormal) < 45)
                    {
                        offset = transform.right;
                    }
                    else if (Vector2.Angle(-transform.up, collisionNormal) < 45)
                    {
                        offset = -transform.up;
                    }
                    else
                    {
                        offset = -transform.right;
                    }
                    offset *= 0.2f;
                }
                // The int overload of Random.Range excludes the max, so the rotation is 0..358
                // degrees.
                PaintSplash splash = (Instantiate(splashObject, offset == Vector3.zero ? new Vector3(contactPoint.x, contactPoint.y) : transform.position + offset, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 359))) as GameObject).GetComponent<PaintSplash>();
                splash.transform.SetParent(transform, true);
                splash.power = power;
                splash.SetColor(PaintedColor);
                splash.SetId(id);
                currentSplash = splash;
            }

            // Very slow balls get no splatter effect. A power above 0.75 picks the fast effect.
            if (ball.paintSplash != null && ball.lastVelocity.magnitude > 0.08f)
            {
                GameObject paintEffect = (GameObject)GameObject.Instantiate(power > 0.75f ? ball.paintSplash : ball.paintSplashSlow);
                paintEffect.transform.Rotate(Mathf.Sign((transform.position).y - contactPoint.y) * Vector2.Angle(Vector2.right, contactPoint - (Vector2)transform.position), 0, 0);
                paintEffect.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0);
                paintEffect.GetComponent<ParticleSystemRenderer>().material.color = PaintBucket.GetTintColor(PaintedColor);
                foreach (Transform child in paintEffect.transform)
                {
                    child.GetComponent<ParticleSystemRenderer>().material.color = PaintBucket.GetTintColor(PaintedColor);
                }
            }
        }
    }

    /// <summary>
    /// Paints without a ball, so the broadcast carries a null ball. The splash is centred with a
    /// fixed power of 1.2.
    /// </summary>
    public void Paint(PaintColor newColor)
    {
        if (!IsPainted || newColor != PaintedColor)
        {
            PaintedColor = newColor;
            IsPainted = true;
            Messenger.Broadcast<CollisionableObject, Ball, PaintColor>("TileColored", this, null, PaintedColor);
            if (currentSplash != null)
            {
                currentSplash.Die(1);
            }
            PaintSplash splash = (Instantiate(splashObject, transform.position, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 359))) as GameObject).GetComponent<PaintSplash>();
            splash.transform.SetParent(transform, true);
            splash.power = 1.2f;
            splash.SetColor(PaintedColor);
            splash.SetId(id);
            currentSplash = splash;
        }
    }
}
