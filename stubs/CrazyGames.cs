// Stand-in for the CrazyGames SDK v1 CrazyEvents (sponsor events are only logged).
using UnityEngine;

public class CrazyEvents : MonoBehaviour {
	static CrazyEvents instance;

	public static CrazyEvents Instance {
		get {
			if (!instance) instance = new GameObject("CrazyEvents").AddComponent<CrazyEvents>();
			return instance;
		}
	}

	public void GameplayStart() { Debug.Log("CrazyEvents: GameplayStart"); }
	public void GameplayStop() { Debug.Log("CrazyEvents: GameplayStop"); }
	public void HappyTime() { Debug.Log("CrazyEvents: HappyTime"); }
}
