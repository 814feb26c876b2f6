/*
 * Stores the 2D position and rotation angle of a physics object.
 */
using UnityEngine;

public class PhysicsObjectMemento : Memento {

    public Vector2 position;
    public float rotation;

}
