/*
 * Destructible exp pickup whose HealthBar x-scale tracks health against the starting health; at
 * zero it decrements the spawner's count and destroys itself.
 */
using UnityEngine;

public class ExpPoint : MonoBehaviour
{
	public int health;
	private int maxHealth;

	public Transform HealthBar;

	public int AddExp;
	public int AddHealth;
	
	
	
	void Start ()
	{
		maxHealth = health;
	}
	
	void Update ()
	{
		// Ratio of health to maxHealth, e.g. maxHealth 50, health 25 gives 25 / 0.5 / 100 = 0.5.
		HealthBar.localScale = new Vector3 (health / (maxHealth / 100f) / 100, 1, 1);
		
		if (gameObject && health <= 0) {
			GameObject.Find ("ExpPointerSpawner").GetComponent<ExpPointsSpawner> ().ObjectsNumber--;
			Destroy (gameObject);
		}
		
		
	}
	


}
