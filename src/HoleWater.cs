using UnityEngine;
using System.Collections;

/// <summary>
/// Water strip under the holes. Drops make ripples and each hole tints its own slot, _Color1 (left)
/// to _Color5 (right).
/// </summary>
public class HoleWater : MonoBehaviour {

    public Color tint;
    public float 	splashDuration = 2f;
    public AnimationCurve	splash;
    Renderer 	_renderer;

    float		_leftBounds;
    float 		_rightBounds;
    bool		_playing;

    void Start() {
        if (Level.Instance.SelectedLevel.branch > 0)
        {
            // Ocultamos estos agua en los niveles de branch mayor que 0
            this.gameObject.SetActive(false);
        }
        else
        {
            // Keeps only the bottom third of the quad.
            OptimizeQuad(3);

            _renderer = GetComponent<Renderer>();
            // LOW quality registers no listeners, so there are no splashes or tints.
            if (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW)
            {
                Material mat = _renderer.material;
                mat.shader = Shader.Find("Shader Forge/2DWaterSimple");
                mat.SetTexture("_Texture", Resources.Load<Texture>("OnDemand/Textures/simple_water"));
                mat.SetTextureScale("_Texture", new Vector2(3, 5));
            }
            else
            {
                Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
                Messenger.AddListener<DroppableObject>("DroppableInTheHole", OnDroppableInTheHole);
                Messenger.AddListener<GummyHoleCover>("GummyHoleCoverDestroyed", OnGummyHoleCoverDestroyed);

                // Calculamos las x máxima y mínima que puede ocupar una partícula de líquido
                float extX = transform.lossyScale.x * GetComponent<MeshFilter>().sharedMesh.bounds.extents.x;
                _leftBounds = transform.position.x - extX;
                _rightBounds = transform.position.x + extX;

                _renderer.material.SetColor("_Color1", tint);
                _renderer.material.SetColor("_Color2", tint);
                _renderer.material.SetColor("_Color3", tint);
                _renderer.material.SetColor("_Color4", tint);
                _renderer.material.SetColor("_Color5", tint);
            }
        }
    }

    /// <summary>
    /// MeshFilter.mesh returns this object's own copy, so the shared asset stays untouched. With
    /// factor 3, y runs from -0.5 to about -0.167, and v from 0 to 1/3 so the texture keeps its
    /// proportions.
    /// </summary>
    void OptimizeQuad(float factor)
    {
        Mesh originalMesh = GetComponent<MeshFilter>().mesh;
        Mesh optimizedMesh = originalMesh;
        int[] triangles = { 0, 1, 2, 1, 0, 3 };
        Vector3[] vertices =
        {
            new Vector3(-0.5f, -0.5f),
            new Vector3(0.5f, -0.5f + 1f / factor),
            new Vector3(0.5f, -0.5f),
            new Vector3(-0.5f, -0.5f + 1f / factor)
        };
        Vector2[] uv =
        {
            new Vector2(0, 0),
            new Vector2(1, 1f / factor),
            new Vector2(1, 0),
            new Vector2(0, 1f / factor)
        };

        // Triangles are set before vertices, so the current mesh must already have at least four
        // vertices.
        optimizedMesh.triangles = triangles;
        optimizedMesh.vertices = vertices;
        optimizedMesh.uv = uv;

        GetComponent<MeshFilter>().mesh = optimizedMesh;
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
        Messenger.RemoveListener<DroppableObject>("DroppableInTheHole", OnDroppableInTheHole);
        Messenger.RemoveListener<GummyHoleCover>("GummyHoleCoverDestroyed", OnGummyHoleCoverDestroyed);
    }

    void OnBallInTheHole(Hole hole, Ball ball)
    {
        ObjectDropped(ball.gameObject);

        if (ball.IsPainted) {
            // Pintamos el hole
            if (ball.PaintedColor.HasValue)
            {
                Color color = PaintBucket.GetTintColor(ball.PaintedColor.Value);
                float sum = color.r + color.g + color.b;

                // For pure red (1,0,0), sum is 1 and factor is 1, which gives (1, 0.25, 0.5).
                float factor = color.r / sum;
                color = new Color(color.r, color.g + (1 - color.g) * factor / 4, color.b + (1 - color.b) * factor / 2);

                // Unknown hole ids paint nothing.
                switch (hole.id)
                {
                    case "left": StartCoroutine(Paint("_Color1", color)); break;
                    case "leftcenter": StartCoroutine(Paint("_Color2", color)); break;
                    case "center": StartCoroutine(Paint("_Color3", color)); break;
                    case "rightcenter": StartCoroutine(Paint("_Color4", color)); break;
                    case "right": StartCoroutine(Paint("_Color5", color)); break;
                }
            }
        }
    }

    IEnumerator Paint(string colorProp, Color color, float animTime = 1f)
    {
        Color initialColor = _renderer.material.GetColor(colorProp);
        float t = 0f;

        while (t < animTime)
        {
            _renderer.material.SetColor(colorProp, Color.Lerp(initialColor, color, t / animTime));

            yield return null;

            t += Time.deltaTime;

        }

        // The loop stops before t reaches animTime, so the exact colour is set here.
        _renderer.material.SetColor(colorProp, color);
    }

    IEnumerator PaintAndRestore(string colorProp, Color color, float waitTime)
    {
        // Fades in over 0.2 s, holds for waitTime, then returns to tint over 1 s.
        yield return Paint(colorProp, color, 0.2f);

        yield return new WaitForSeconds(waitTime);

        yield return Paint(colorProp, tint);
    }

    void OnDroppableInTheHole(DroppableObject droppable)
    {
        ObjectDropped(droppable.gameObject);
    }

    void ObjectDropped(GameObject go)
    {
        // Only one splash at a time; drops during a splash are ignored. StartCoroutine needs an
        // active object.
        if (!_playing && gameObject.activeSelf)
        {
            StartCoroutine(
                DoSplash(new Vector2(Mathf.InverseLerp(_leftBounds, _rightBounds, go.transform.position.x), 0.15f)));
        }
    }

    void OnGummyHoleCoverDestroyed(GummyHoleCover gummyCover)
    {
        Color color = new Color(0.28f, 0.137f, 0.494f);

        switch (gummyCover.holeId)
        {
            case "left": StartCoroutine(PaintAndRestore("_Color1", color, 0.6f)); break;
            case "leftcenter": StartCoroutine(PaintAndRestore("_Color2", color, 0.6f)); break;
            case "center": StartCoroutine(PaintAndRestore("_Color3", color, 0.6f)); break;
            case "rightcenter": StartCoroutine(PaintAndRestore("_Color4", color, 0.6f)); break;
            case "right": StartCoroutine(PaintAndRestore("_Color5", color, 0.6f)); break;
        }
    }

    IEnumerator DoSplash(Vector2 point)
    {
        _playing = true;

        _renderer.material.SetVector("_Point", new Vector4(point.x, point.y));

        float time = 0;
        while (time < splashDuration)
        {
            yield return null;
            time += Time.deltaTime;

            _renderer.material.SetFloat("_Ripples", splash.Evaluate(time / splashDuration));
        }

        _playing = false;
    }
}
