using UnityEngine;

/// <summary>
/// Every train the player can own, in the order the train screen lists them. The first one is
/// owned from the start. Held by GameManager, filled in the inspector.
/// </summary>
[System.Serializable]
public class TrainTypes
{
	[System.Serializable]
	public class TrainType
	{
		public string editorLabel;				// name sent to analytics
		public string nameKey;					// localization key of the name shown

		public GameObject prefab_engine;		// the engine, built at the front
		public GameObject prefab_carriage;		// one per carriage, behind the engine

		public int seatsPerCarriage = 2;		// passengers each carriage holds
		public int startCarriages = 1;			// carriages when bought
		public int maxCarriages = 3;			// carriages it can have at most

		public int trainCost;					// coins to buy it
		public int extraCarriageCost;			// coins for one more carriage
		public int refuelCost;					// coins to fill the fuel back to 100%
		public int repairCost;					// coins to repair it back to 100%

		public float fuelUsedPerGame = 10f;		// fuel % each finished game uses
		public float repairUsedPerGame = 5f;	// repair % each finished game (a crash) costs
	}

	public TrainType[] trainTypes = new TrainType[0];
}
