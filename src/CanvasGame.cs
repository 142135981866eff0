/*
 * Holds the game HUD and registers itself as CanvasGame.s. Methods that write to a HUD element
 * skip it when it is missing. updateStats writes team kills, adding flags in capture-the-flag and
 * goals in a soccar game.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class CanvasGame : MonoBehaviour {
		public static CanvasGame s;
		public GameObject centeredReticle, panelMoreGames, healthBarObj, panelTeamInfo;
		public RectTransform healthRect;
		public Text txtClock, txtStats, txtAltitude, txtResults;

		void Awake() {
			s = this;
		}

		public void showHealthBar(bool b) {
			if (healthBarObj) healthBarObj.SetActive(b);
		}

		public void showPanelTeamInfo(bool b) {
			if (panelTeamInfo) panelTeamInfo.SetActive(b);
			if (b) updateStats();
		}

		public void UpdateAltitude(float y) {
			if (txtAltitude) txtAltitude.text = "Alt: " + Mathf.RoundToInt(y);
		}

		public void updateStats() {
			Game g = Game.s;
			if (!g || !txtStats) return;
			string t = "BLUE Kills: " + g.teamBlueKills + "  RED Kills: " + g.teamRedKills;
			if (Game.arenaMode == ArenaMode.CaptureTheFlag) t += "\nBLUE Flags: " + g.teamBlueFlags + "  RED Flags: " + g.teamRedFlags;
			if (GameData.s.settings.isSoccarGame) t += "\nBLUE Goals: " + g.teamBlueGoals + "  RED Goals: " + g.teamRedGoals;
			txtStats.text = t;
		}

		// Called by Game.Update through SendMessage when Escape is pressed.
		void userPressedEsc() {
			// Toggles pause. The cursor is shown while paused or whenever the game is not active.
			PauseMenuPanel p = PauseMenuPanel.s;
			if (!p) return;
			p.setVisible(!p.isVisible);
			Game.s.pauseMenuVisible = p.isVisible;
			Game.s.setCursor(p.isVisible || !Game.s.gameActive);
		}
	}
}
