/*
 * A paint bucket that paints the ball with its color on every hit. At most once per half second, a
 * hit faster than 0.1 also spawns tinted splash particles and kicks a swinging animation. Start
 * copies the sprite into a child object and hides the original, so Update can rotate only that
 * child with a damped spring. GetTintColor and HexToColor map each paint color to a fixed RGB
 * value, and PaintSplash uses them as well.
 */
using UnityEngine;
using System;

public class PaintBucket : UnbreakableObject {

    private const float PARTICLES_WAIT_TIME = 0.5f;

    /**
     * PUBLIC VARIABLES
     */
    public PaintColor paintColor;
    public GameObject dropParticles;
    public Texture2D[] splashTextures;

    /**
     * PRIVATE VARIABLES
     */
    private float hitWait;
    private GameObject spriteContainer;
    /// <summary>
    /// Sprite tilt in degrees, stepped by angularVelocity every frame.
    /// </summary>
    private float angle;
    private float angularVelocity;    

	/**
	 * UNITY EVENT FUNCTIONS
	 */
    protected override void Start() {
        base.Start();
        // set up sprite container
        spriteContainer = new GameObject("sprite");
        try {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();

            SpriteRenderer spriteRenderer = spriteContainer.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = sr.sprite;
            spriteContainer.transform.parent = this.transform;
            spriteContainer.transform.localPosition = Vector3.zero;
            spriteContainer.transform.localRotation = Quaternion.identity;
            spriteContainer.transform.localScale = Vector3.one;

            // Disable original sprite
            sr.enabled = false;
        } catch (Exception e) {
            // Without a SpriteRenderer, the error is only logged, and the new child keeps no
            // sprite.
            Debug.Log(e);
        }
    }
    protected override void Update() {
        base.Update();
        // Spring-like animation
        angularVelocity -= Mathf.Sin(Mathf.Deg2Rad * angle) * 8.0f;
        angularVelocity *= 0.9f;
        angle += angularVelocity;

        spriteContainer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
    }

    /**
     * PUBLIC FUNCTIONS
     */
    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0) {
        base.Hit(ball, contactPoint, incomingVelocity, hitPower);

        // Animation & sound effects
        if (Time.time - hitWait > PARTICLES_WAIT_TIME && incomingVelocity.magnitude > 0.1f) {
            // Animation
            angularVelocity += incomingVelocity.x * 0.3f;
            // Instantiate particles
            GameObject particles = Instantiate(dropParticles);

            Vector3 position = particles.transform.localPosition;

            particles.transform.SetParent(transform);

            // After parenting, the prefab's own position is reapplied as an offset relative to the
            // bucket.
            particles.transform.localPosition = position;

            MaterialPropertyBlock m = new MaterialPropertyBlock();
            m.SetColor("_Color", GetTintColor(paintColor));

            // Child particle systems get the tint through their material. The root system gets it
            // through the property block below.
            foreach (Transform child in particles.transform) {
                child.GetComponent<ParticleSystemRenderer>().material.color = GetTintColor(paintColor);
            }

            // The enum's integer value is the array index, so splashTextures needs an entry for
            // each color, in enum order.
            m.SetTexture("_MainTex", splashTextures[(int) paintColor]);
            particles.GetComponent<ParticleSystemRenderer>().SetPropertyBlock(m);

            hitWait = Time.time;
        }

        // Runs on every hit, even when the cooldown skips the effects.
        PaintBall(ball);
    }

    /**
     * VIRTUAL FUNCTIONS
     */
    public virtual void PaintBall(Ball ball) {
        // Hit calls this last. Subclasses may override it to paint differently.
        ball.Paint(paintColor);
    }

    /**
     * UTILITY FUNCTIONS
     */
     public static Color GetTintColor(PaintColor color) {
        // Any color not listed falls back to black.
        switch (color) {
            case PaintColor.GREEN:
                return HexToColor(0x00C252);
            case PaintColor.RED:
                return HexToColor(0xEB234E);
            case PaintColor.PURPLE:
                return HexToColor(0x5B34FC);
            case PaintColor.YELLOW:
                return HexToColor(0xF4C800);
            default:
                return Color.black;
        }
     }

     public static Color HexToColor(uint HexVal) {
         // Reads 0xRRGGBB with full alpha. For example, 0xF4C800 gives 244/255 ≈ 0.957 red,
         // 200/255 ≈ 0.784 green and 0 blue.
         byte R = (byte) ((HexVal >> 16) & 0xFF);
         byte G = (byte) ((HexVal >> 8) & 0xFF);
         byte B = (byte) ((HexVal) & 0xFF);

         return new Color((float)R / 255f, (float)G / 255f, (float)B / 255f);
     }
}
