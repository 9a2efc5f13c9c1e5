/*
 * Set gives a grass tuft a random scale within the ranges and a yaw within 30 degrees either way,
 * plus one colour between minColor and maxColor shared by every leaf.
 */
using UnityEngine;

public class Pasto : MonoBehaviour {
	[SerializeField] float minSizeX = 0.5f;
	[SerializeField] float maxSizeX = 1;
	[SerializeField] float minSizeY = 0.25f;
	[SerializeField] float maxSizeY = 0.5f;
	[SerializeField] Color minColor;
	[SerializeField] Color maxColor;
	[SerializeField] SpriteRenderer[] hojas;

	public void Set () {
		Vector3 scale;
		scale.x = Random.Range(minSizeX, maxSizeX);
		scale.y = Random.Range(minSizeY, maxSizeY);
		scale.z = 1;
		transform.localScale = scale;
		transform.Rotate(0, Random.Range(-30f, 30f), 0);
		Color col=Color.Lerp(minColor, maxColor, Random.value);
		foreach (SpriteRenderer hoja in hojas) {
			hoja.color = col;
		}
	}
}
