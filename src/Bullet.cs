/*
 * Bullet data and hit handling: setBullet stores damage and an ownership flag after the bullet is
 * spawned, and a collision with a Player or ExpPoint subtracts that damage. A kill by an owned
 * bullet credits exp to the static local player. The bullet then destroys itself; any other
 * collision leaves it flying.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
	private bool ownedMine;
	private int damage;

	public void setBullet (bool ownedMine, int damage)
	{
		this.ownedMine = ownedMine;
		this.damage = damage;
	}

	public int GetDamage ()
	{
		return damage;
	}

	public bool GetOwned ()
	{
		return ownedMine;
	}

	void OnCollisionEnter2D (Collision2D coll)
	{
		if (coll.transform.tag == "Player") {

			// Players are damaged only while their PlayerInput.control is true.
			if (coll.transform.gameObject.GetComponent<PlayerInput> ().control) {
				coll.transform.gameObject.GetComponent<PlayerStats> ().health -= GetDamage ();
			}

			if (coll.transform.gameObject.GetComponent<PlayerStats> ().health <= 0 && ownedMine) {
				// Integer half of the victim's exp, e.g. exp 31 gives 15.
				PlayerInput.myPlayer.exp += coll.transform.gameObject.GetComponent<PlayerStats> ().exp / 2;
			}

			if (gameObject) {
				Destroy (gameObject);
			}
		} else if (coll.transform.gameObject.tag == "ExpPoint") {
			
			coll.transform.gameObject.GetComponent<ExpPoint> ().health -= GetDamage ();

			if (coll.transform.gameObject.GetComponent<ExpPoint> ().health <= 0 && ownedMine) {
				PlayerInput.myPlayer.exp += coll.transform.gameObject.GetComponent<ExpPoint> ().AddExp;
			}
			
			if (gameObject) {
				Destroy (gameObject);
			}
		}
	}
}
