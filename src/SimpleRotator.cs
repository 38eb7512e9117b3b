/*
 * Spins the transform each physics step by rotation times speed, in degrees per second.
 */
using UnityEngine;

public class SimpleRotator : MonoBehaviour {

	public Vector3 rotation = new Vector3();
	public float speed = 1;

	// Use this for initialization
	void Start () {
	
	}

	void FixedUpdate ()
	{
		transform.Rotate(rotation * speed * Time.fixedDeltaTime);
	}

}
