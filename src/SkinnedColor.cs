/*
 * Tints this object's renderer with the team colour from GameSettings: "blue" and "red" match
 * exactly, and any other string gives white.
 */
using UnityEngine;

namespace Zalritor {
	public class SkinnedColor : MonoBehaviour {
		[System.NonSerialized] public Color color = Color.white;

		public void setNameColor(string team) {
			GameSettings st = GameData.s.settings;
			color = team == "blue" ? st.colorTeamBlue : team == "red" ? st.colorTeamRed : Color.white;
			Renderer r = GetComponent<Renderer>();
			if (r && r.material) r.material.color = color;
		}
	}
}
