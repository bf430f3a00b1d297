/*
 * Tank controller. ItsMy marks this instance as the local player by setting the static thisObj and
 * myPlayer and enabling control. Each physics step refills the shot cooldown. While controlled,
 * each step also aims the turret, moves inside a ±130 square, fires on Space, trails the camera
 * and ticks the exp spawner. shoot spawns a bullet and removes it after one second.
 */
using UnityEngine;
using System.Collections;
using ControlFreak2;

public class PlayerInput : MonoBehaviour
{

	public static GameObject thisObj;

	public GameObject Bullet;
	public bool control;

	private ExpPointsSpawner expSpawner;
	public Transform towerObj;
	public Transform towerPistol;
		public float MoveSpeed;

	public static PlayerStats myPlayer;


	public void ItsMy ()
	{	
		expSpawner = GameObject.Find ("ExpPointerSpawner").GetComponent<ExpPointsSpawner> ();
		thisObj = gameObject;	



		myPlayer = gameObject.GetComponent<PlayerStats> ();
		// Starts the local player with a full cooldown so it can fire at once.
		myPlayer.ShootCurrentSpeed = myPlayer.ShootSpeed;

		
		control = true;
	}


	void FixedUpdate ()
	{
		StartCoroutine (CUpdate ());
	}

	private IEnumerator CUpdate ()
	{
		if (gameObject.GetComponent<PlayerStats> ().ShootCurrentSpeed < gameObject.GetComponent<PlayerStats> ().ShootSpeed) {
			// Refills at 100 per second, so ShootSpeed 50 takes 0.5 s.
			gameObject.GetComponent<PlayerStats> ().ShootCurrentSpeed += Time.deltaTime * 100;
		}
		if (control) {
			
			Vector3 mousePos = new Vector3 (-CF2Input.GetAxis ("Mouse X"), -CF2Input.GetAxis ("Mouse Y"));
			
			// Negated axes (0, -1) give angle 90, so the turret z rotation becomes 0.
			float angle = Mathf.Atan2 (mousePos.y, mousePos.x) * Mathf.Rad2Deg;
			
				towerObj.rotation = Quaternion.Euler (new Vector3 (0f, 0f, -angle + 90));
				Vector3 np = transform.position + Vector3.left * CF2Input.GetAxis ("Horizontal") * MoveSpeed * Time.deltaTime + Vector3.up * CF2Input.GetAxis ("Vertical") * MoveSpeed * Time.deltaTime;
				
				if (isAround (np)) {
					// At a 0.02 s step, t = 0.5 moves halfway to np.
					transform.position = Vector3.Slerp (transform.position, np, Time.deltaTime * 25);
				}
				if (CF2Input.GetKey (KeyCode.Space) && myPlayer.ShootCurrentSpeed >= myPlayer.ShootSpeed) {
					PlayerSpawner.ps.Shot ();
			}
				
				StartCoroutine (cameraControl ());
				expSpawner.CUpdate ();
		}
		yield return null;
	}
	public void shoot ()
	{
		if (gameObject.GetComponent<PlayerStats> ().ShootCurrentSpeed >= gameObject.GetComponent<PlayerStats> ().ShootSpeed) {
			gameObject.GetComponent<PlayerStats> ().ShootCurrentSpeed = 0;
			GameObject bullet = Instantiate (Bullet, towerPistol.position, Quaternion.identity) as GameObject;
			bullet.GetComponent<Rigidbody2D> ().AddRelativeForce (towerObj.up * Time.fixedDeltaTime * 1.2f, ForceMode2D.Impulse);
			// Bullets fired while control is true award exp on kills.
			bullet.GetComponent<Bullet> ().setBullet (control, gameObject.GetComponent<PlayerStats> ().ShootDMG);
			StartCoroutine (timerBullet (bullet));
		}
	}
	
	IEnumerator cameraControl ()
	{
		// Eases the camera toward the tank, offset 20 units on z.
		Camera.main.transform.position = Vector3.Slerp (Camera.main.transform.position, new Vector3 (transform.position.x, transform.position.y, transform.position.z + 20), Time.deltaTime * 10);
		yield return null;
	}
	
	IEnumerator timerBullet (GameObject bullet)
	{
		yield return new WaitForSeconds (1f);
		// The bullet may already have destroyed itself on a hit.
		if (bullet != null) {
			Destroy (bullet);
		}
		yield return null;
	}
	
	bool isAround (Vector3 vec)
	{
		// Edges at exactly ±130 still count as inside.
		if (vec.x > 130 || vec.x < -130 || vec.y > 130 || vec.y < -130) {
			return false;
		}
		return true;
	}
}
