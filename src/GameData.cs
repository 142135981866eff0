/*
 * Per-scene holder of settings and map info, reachable as GameData.s. Awake creates blank ones
 * only when none were assigned, so values set before Awake are kept.
 */
using UnityEngine;

namespace Zalritor {
	public class GameData : MonoBehaviour {
		public static GameData s;
		public GameSettings settings;
		public MapInfo curMapInfo;
		public GameChoices choices = new GameChoices();
		public Sprite preferredReticle;

		void Awake() {
			s = this;
			if (!settings) settings = ScriptableObject.CreateInstance<GameSettings>();
			if (!curMapInfo) curMapInfo = ScriptableObject.CreateInstance<MapInfo>();
		}
	}
}
