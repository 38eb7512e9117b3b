/*
 * Scrolls the renderer's main texture offset at a rate scaled by its tiling. Each axis is wrapped
 * back near the -1 to 1 range, and the offset can jump to a random start.
 */
using UnityEngine;

public class SimpleTextureRotator : MonoBehaviour {

	public Vector2 rotation;
	private Vector2 temp;

	public Vector2 tiling;

	public float speedMultiplier = 1;

	// Use this for initialization
	void Start () {
		// Tiling is captured once at Start, so later changes to the material's scale don't affect
		// the scroll rate.
		tiling = GetComponent<Renderer> ().material.mainTextureScale;
	}
	
	// Update is called once per frame
	void Update () {
		temp = GetComponent<Renderer>().material.mainTextureOffset;

		Vector2 update = rotation * Time.deltaTime * speedMultiplier;
		update.Scale (tiling);

		temp += update;

		// Shifting by one whole unit leaves a repeating texture looking the same; for example,
		// 1.02 becomes 0.02.
		if (temp.x > 1)
			temp.x -= 1;
		if (temp.x < -1)
			temp.x += 1;
		if (temp.y > 1)
			temp.y -= 1;
		if (temp.y < -1)
			temp.y += 1;

		GetComponent<Renderer>().material.mainTextureOffset = temp;
	}

	public void FindNewStartPosition()
	{
		GetComponent<Renderer>().material.mainTextureOffset = new Vector2 (Random.value, Random.value);
	}

}
