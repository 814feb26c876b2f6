/*
 * Defines a snow heap that shrinks when hit and saves its scale along with the usual mortal-object
 * state, so a restore can put the size back.
 */
using UnityEngine;

public class SnowHeapMemento : MortalObjectMemento {
    public Vector3 scale;
}

public class SnowHeap : MortalObject {
	private Transform myTransform;

    [Range(0.3f, 0.9f)]
	public float scaleReduction = 0.5f;


	protected override void Start () {

        base.Start();

        myTransform = transform;
	}


	protected override void GetHit () {
		// Scale compounds with each hit: with the default 0.5, a heap at scale 1 goes to 0.5 after
		// one hit and 0.25 after two.
		myTransform.localScale = myTransform.localScale * scaleReduction;
	}



    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // An inactive heap records no memento.
        if (gameObject.activeSelf)
        {
            SnowHeapMemento memento = new SnowHeapMemento();

            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            // When illuminated is set the sprite is saved, otherwise the colour. Objects without a
            // SpriteRenderer save their "_Diffuse" texture instead.
            if (spriteRenderer != null)
            {
                if (illuminated != null)
                    memento.defaultSprite = spriteRenderer.sprite;
                else
                    memento.defaultColor = spriteRenderer.color;
            }
            else
                memento.defaultTexture = GetComponent<Renderer>().material.GetTexture("_Diffuse");

            memento.hits = _hits;
            memento.scale = transform.localScale;

            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento)
    {
        // The base call restores the shared mortal-object fields, so only the scale is applied
        // here.
        base.RestoreFromMemento(memento);

        SnowHeapMemento mem = memento as SnowHeapMemento;

        transform.localScale = mem.scale;
    }
}
