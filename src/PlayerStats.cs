/*
 * Holds a player's health, experience, level and upgrade stats and keeps its health bar,
 * experience slider and level text current. Each frame runs CUpdate. For the controlled player,
 * CUpdate also clamps health, respawns on death and levels up.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PlayerStats : MonoBehaviour {

	public Transform Health;
	public Slider sliderExp;
	public Text TextLvl;
	public int health;
	public int maxHealth = 100;
	public int ShootDMG = 10;
	public float ShootCurrentSpeed;
	public float ShootSpeed = 55f;
	public int PlayerSpeed;
	public int exp = 0;
	public int lvl = 0;
	public int updates = 0;
	public int MaxExp;
	public int MaxLvl;

	void Start () {
		if (this.GetComponent<PlayerInput> ().control) {
			sliderExp = GameObject.Find ("Slider").GetComponent<Slider> ();
			TextLvl = GameObject.Find ("TextLevel").GetComponent<Text> ();
		}
	}

	IEnumerator CUpdate() {
		// The bar width is the health fraction, for example 150 health with a maxHealth of 200
		// gives 0.75.
		Health.localScale = new Vector3 (health/(maxHealth/100f)/100, 1, 1);
		if (this.GetComponent<PlayerInput> ().control) {
			if(health > maxHealth) {
				health = maxHealth;
			}
			if (health <= 0 && this.gameObject != null) {
				Destroy (this.gameObject);
				if(this.gameObject.GetComponent<PlayerInput>().control) {
					AppodealAds.Unity.Api.Appodeal.show(131); 
				}
				PlayerSpawner.ps.CreatePlayerObject();
			}
			TextLvl.text = "level: "+lvl;
			sliderExp.value = exp/(MaxExp/100f)/100f;
			// For example, with exp 130 and MaxExp 100, exp becomes 30, MaxExp becomes 200, lvl
			// rises by one and health refills.
			if(exp >= MaxExp && lvl != MaxLvl) {
				exp -= MaxExp;
				MaxExp *= 2;
				lvl++;
				health = maxHealth;
			}
		}
		yield return null;
	}

	void Update() {
		StartCoroutine(CUpdate ());
	}

	public void UpdateStats(int i) {
		// Each upgrade costs one of the updates earned by level: health rises by 50 up to 600,
		// damage by 10 up to 100, and ShootSpeed falls by 5 down to 5.
		if(updates < lvl && updates <= 30) {
			if(i == 1) {
				if(maxHealth < 600) {
					updates++;
					maxHealth += 50;
					health = maxHealth;
				}
				return;
			}
			if(i == 2) {
				if(ShootDMG < 100) {
					updates++;
					ShootDMG += 10;
				}
				return;
			}
			if(i == 3) {
				if(ShootSpeed > 5f) {
					updates++;
					ShootSpeed -= 5f;
				}
				return;
			}
		}
	}
}
