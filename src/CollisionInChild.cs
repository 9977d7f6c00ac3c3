/*
 * Passes trigger entries on a child collider to the parent racer's AI_Control, running them as
 * coroutines on this child.
 */
using UnityEngine;

public class CollisionInChild : MonoBehaviour
{
    AI_Control control;

    void Start()
    {
        control = transform.parent.GetComponent<AI_Control>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        StartCoroutine(control.OnTriggerEnter2D_Child(other));
    }
}
