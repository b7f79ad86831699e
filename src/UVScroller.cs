/*
 * Scrolls this object's material texture offset by speed per second.
 */
using UnityEngine;

public class UVScroller : MonoBehaviour
{
	public Vector2 speed;

	private void Update()
	{
		GetComponent<Renderer>().material.mainTextureOffset += speed * Time.deltaTime;
	}
}
