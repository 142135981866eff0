/*
 * Publishes the game state as an int under the gameState room property; outside a room it does
 * nothing.
 */
using UnityEngine;

namespace Zalritor {
	public class NetPlayer : MonoBehaviour {
		public void updateGameStateRoomProp(GameState state) {
			if (PhotonNetwork.room == null) return;
			PhotonNetwork.room.CustomProperties["gameState"] = (int)state;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
		}
	}
}
