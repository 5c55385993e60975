/*
 * Holds inspector links to the game, ad, purchase and game-center manager components, with no
 * logic.
 */
using UnityEngine;

public class CLbuildSettings : MonoBehaviour {

	public GameManager			gameManager;
	public CLadManager			adManager;
	public CLpurchaseManager	purchaseManager;
	public CLgameCenterManager	gameCenterManager;
    
}
