/*
 * Keeps the lobby's player names, each once, and shows them one per line.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class SuperChat : MonoBehaviour {
		public static SuperChat s;
		public Text txtLobbyPlayers;
		readonly List<string> lobbyPlayers = new List<string>();

		void Awake() {
			s = this;
		}

		public void startAddLobbyPlayer() {
			// The login nickname wins; an empty one falls back to the Photon player name.
			string n = string.IsNullOrEmpty(phpLogin.formNickname) ? PhotonNetwork.playerName : phpLogin.formNickname;
			if (!lobbyPlayers.Contains(n)) lobbyPlayers.Add(n);
			print("Lobby player: " + n);
			if (txtLobbyPlayers) txtLobbyPlayers.text = string.Join("\n", lobbyPlayers);
		}
	}
}
