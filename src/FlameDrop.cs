/*
 * A short-lived fire drop disables itself on its first trigger contact with anything other than
 * toIgnore or a Bomb-tagged object. Before that it melts meltable blocks, paints canvases when it
 * carries a colour, and hits certain boosters, snowgies and sunflowers. It then spawns burn or
 * extinguish particles. While alive it listens for pause and undo messages, which are registered
 * in Start and removed in OnDestroy.
 */
using UnityEngine;

public class FlameDrop : MonoBehaviour
{
    public GameObject toIgnore;
    public GameObject extinguishParticles;
    public GameObject burnParticles;
    public GameObject flameParticles;
    public PaintColor? paintedColor;
    public Ball parentFireball;

    private float startTime;

    private void Start()
    {
        Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
        Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);

        // Die compares against this to skip particles for drops that end within 0.2 seconds of
        // starting.
        startTime = Time.time;
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
    }

    public void OnPausePhysics(bool pause)
    {
        // Pausing makes the body kinematic so physics stops moving it, and unpausing makes it
        // dynamic again.
        GetComponent<Rigidbody2D>().isKinematic = pause;
    }

    protected void OnPowerUpSelected(PowerUpType powerUp)
    {
        if (powerUp == PowerUpType.UNDO)
        {
            // Undo only hides the drop rather than destroying it.
            gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if ((other.gameObject != toIgnore) && !other.CompareTag("Bomb"))
        {
            // This stays true unless a meltable block was hit, and it picks extinguish or burn
            // particles in Die.
            bool extinguished = true;

            BoosterObject booster = other.GetComponent <BoosterObject>();
            if (booster != null)
            {
				//melt the booster if it doesn't step on it
				if  (booster is ScoreMultiplierObject || booster is ShockWaveObject)
				{
	                booster.Hit(null, Vector2.zero, Vector2.zero, 0);
				}
            }

            Meltable iceblock = other.GetComponent<Meltable>();
            if (iceblock != null)
            {
                iceblock.Melt(2, false);
                if (parentFireball != null)
                {
                    // The broadcast only happens for drops spawned by a fireball, and passes that
                    // ball and the melted block.
                    Messenger.Broadcast<Ball, GameObject>("CoverMelted", parentFireball, iceblock.gameObject);
                }
                extinguished = false;
            }

            if (paintedColor != null)
            {
                CanvasObject canvasObject = other.GetComponent<CanvasObject>();
                if (canvasObject != null)
                {
                    // The cast is valid because the null check above rules out an empty colour.
                    canvasObject.Paint((PaintColor)paintedColor);
                }
            }

            Snowgie snowgie = other.GetComponent<Snowgie>();
            if (snowgie != null)
            {
                snowgie.Hit(null, Vector2.zero, Vector2.zero, 0);
            }

            SunflowerObject sunFlower = other.GetComponent<SunflowerObject>();
            if (sunFlower != null)
            {
                sunFlower.Hit(null, Vector2.zero, Vector2.zero, 0);
            }

            // Die runs for every contact that is not ignored, even when no component matched, so
            // the drop never passes through anything.
            Die(extinguished);
        }
    }

    private void Die(bool extinguished)
    {
        // For example, a hit 0.1 seconds after Start spawns no particles, but the drop is still
        // disabled.
        if (Time.time - startTime > 0.2F)
        {
            if (extinguished)
            {
                GameObject particles = Instantiate(extinguishParticles);
                particles.transform.position = transform.position;
            }
            else
            {
                GameObject particles = Instantiate(burnParticles);
                particles.transform.position = transform.position;
            }
        }

        // Deactivating rather than destroying means the OnDestroy listener removal only happens
        // when the object is actually destroyed.
        gameObject.SetActive(false);
    }
}
