/*
 * Keeps up to MaxObject exp prefabs alive. The controlled player calls CUpdate every physics step,
 * and each call under the cap spawns one prefab at a random spot inside this object's scale
 * footprint. ExpPoint decrements ObjectsNumber when one dies.
 */
using UnityEngine;

public class ExpPointsSpawner : MonoBehaviour
{
	public GameObject[] Objectman;
	private int indexSpawn;

	public int ObjectsNumber;
	public float TimeSpawn = 3;
	public int MaxObject = 10;
	public string PlayerTag = "Player";
	public bool PlayerEnter = true;
	

	
	void Start ()
	{	

		indexSpawn = Random.Range (0, Objectman.Length);
	}
	
	public void CUpdate ()
	{
		if (ObjectsNumber < MaxObject) {
			// Integer Random.Range excludes the max, so scale x 10 gives offsets -5 to 4.
			Vector3 pos = DetectGround (transform.position + new Vector3 (Random.Range (-(int)(transform.localScale.x / 2), (int)(transform.localScale.x / 2)), Random.Range ((int)(-transform.localScale.y / 2), (int)(transform.localScale.y / 2)), 0));
			pos.z += 1;
			Instantiate (Objectman [indexSpawn], pos, Quaternion.identity);
			ObjectsNumber++;
			// The prefab for the next spawn is picked in advance.
			indexSpawn = Random.Range (0, Objectman.Length);
		}
	}
	void OnDrawGizmos ()
	{

	}

	private Vector3 DetectGround (Vector3 position)
	{
		RaycastHit hit;
		// Casts along -Z up to 1000 units with 3D physics; with no hit the input position is kept.
		if (Physics.Raycast (position, -Vector3.forward, out hit, 1000)) {
			
			return hit.point;
		}				
		return position;
	}
}
