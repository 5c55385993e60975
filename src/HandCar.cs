/*
 * Exposes two Transform references for character locators, with no behaviour of its own.
 */
using UnityEngine;

public class HandCar : MonoBehaviour {

	public Transform characterLocator1;
	public Transform characterLocator2;

}
