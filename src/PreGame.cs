using UnityEngine;

/// <summary>
/// Button handler that loads the scene named Game.
/// </summary>
public class PreGame : MonoBehaviour
{
	public void Game ()
	{
		Application.LoadLevel ("Game");
	}
}
