/*
 * Scrolls a material's texture vertically by scrollSpeed per second, wraps the offset above 1, and
 * resets the offset to zero on destroy.
 */
using UnityEngine;

public class ScrollMaterial : MonoBehaviour
{
	public Material mat;
	public string textureName = "_MainTex";
	public float scrollSpeed = 1.0f;

	void Update ()
	{
		Vector2 offset = mat.GetTextureOffset(textureName);
		offset.y += scrollSpeed * Time.deltaTime;
		if(offset.y > 1)
		{
			offset.y--;
		}
		mat.SetTextureOffset(textureName, offset);
		
	}

	void OnDestroy()
	{
		mat.SetTextureOffset(textureName, Vector2.zero);
	}
}
