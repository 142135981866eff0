/*
 * Splash screen. When already logged in, it fills nickname, level, XP, rank and bucks from
 * phpLogin and opens the lobby. Otherwise init hides the lobby and blanks all five texts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class SplashUI : MonoBehaviour {
		public Text txtNickname, txtLevel, txtXP, txtRank, txtBucks;
		public GameObject lobbyPanel;

		void Start() {
			if (phpLogin.logged) {
				updateUI();
				showLobby();
			} else {
				init();
			}
		}

		public void init() {
			if (lobbyPanel) lobbyPanel.SetActive(false);
			foreach (Text t in new[] { txtNickname, txtLevel, txtXP, txtRank, txtBucks }) set(t, "");
		}

		public void updateUI() {
			set(txtNickname, phpLogin.formNickname);
			set(txtLevel, "Level " + phpLogin.curLevel);
			set(txtXP, "XP " + phpLogin.xp + " / " + phpLogin.xpNeeded);
			set(txtRank, "Rank " + phpLogin.curRank);
			set(txtBucks, "Motor Bucks " + phpLogin.curMotorBucks);
		}

		public void showLobby() {
			if (lobbyPanel) lobbyPanel.SetActive(true);
		}

		/// <summary>
		/// Skips any text field left unassigned.
		/// </summary>
		static void set(Text t, string txt) {
			if (t) t.text = txt;
		}
	}
}
