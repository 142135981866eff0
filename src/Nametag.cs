/*
 * Floating nickname in the team colour. assignTeam sets it up and picks its first visibility,
 * showEnemyTag opens a timed window, and Update closes that window once it expires.
 */
using UnityEngine;

namespace Zalritor {
	// Teammates' tags stay shown; an enemy's shows for a while after it is hit; the client's own is hidden.
	public class Nametag : MonoBehaviour {
		public TextMesh txt;
		public float enemyTagDur = 3f;
		[System.NonSerialized] public Color color = Color.white;
		PlayerEntity pe;
		float showUntil;

		public void assignTeam(TeamName team, PlayerEntity pe) {
			this.pe = pe;
			// Uses an existing child TextMesh, or else makes one 3 units above the object.
			if (!txt) txt = GetComponentInChildren<TextMesh>();
			if (!txt) {
				GameObject go = new GameObject("Nametag");
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.up * 3;
				txt = go.AddComponent<TextMesh>();
			}
			txt.text = pe.player.nickname;
			color = team == TeamName.Blue ? GameData.s.settings.colorTeamBlue : team == TeamName.Red ? GameData.s.settings.colorTeamRed : Color.white;
			Renderer r = txt.GetComponent<Renderer>();
			if (r && r.material) r.material.color = color;
			txt.gameObject.SetActive(!pe.player.isClient && !pe.player.isEnemy);
		}

		public void showEnemyTag() {
			showUntil = Time.time + enemyTagDur;
			if (txt) txt.gameObject.SetActive(true);
		}

		void Update() {
			// Only enemies are hidden again, and showUntil returns to 0 so this runs once per
			// window; a tag shown this way on a non-enemy stays on.
			if (showUntil > 0 && Time.time > showUntil && txt && pe && pe.player && pe.player.isEnemy) {
				txt.gameObject.SetActive(false);
				showUntil = 0;
			}
		}
	}
}
