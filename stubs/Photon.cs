// Stand-in for Photon PUN classic (PhotonNetwork, Room, ServerSettings, ExitGames Hashtable): one local room, no network.
using UnityEngine;

public enum CloudRegionCode { eu, us, asia, jp, au, usw, sa, cae, kr, none }

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

public class ServerSettings {
	public string AppID;
	public CloudRegionCode PreferredRegion;
}

public class Room {
	public ExitGames.Client.Photon.Hashtable CustomProperties { get; } = new ExitGames.Client.Photon.Hashtable();

	public void SetCustomProperties(ExitGames.Client.Photon.Hashtable props) {
		if (props != CustomProperties)
			foreach (var kv in props) CustomProperties[kv.Key] = kv.Value;
	}
}

public static class PhotonNetwork {
	public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();
	public static ConnectionState connectionState { get; private set; }
	public static bool connected => connectionState == ConnectionState.Connected;
	public static Room room { get; private set; }
	public static bool inRoom => room != null;
	public static bool isMasterClient => inRoom;
	public static string playerName { get; set; } = "";

	public static bool ConnectUsingSettings(string gameVersion) {
		connectionState = ConnectionState.Connecting;
		EngineLoop.frameStart += FinishConnect;
		return true;
	}

	/// <summary>
	/// No server is contacted, unlike PUN: when EngineLoop.frameStart next fires, the state becomes
	/// Connected if an AppID is set, else Disconnected.
	/// </summary>
	static void FinishConnect() {
		EngineLoop.frameStart -= FinishConnect;
		if (connectionState == ConnectionState.Connecting)
			connectionState = string.IsNullOrEmpty(PhotonServerSettings.AppID) ? ConnectionState.Disconnected : ConnectionState.Connected;
	}

	public static void Disconnect() {
		connectionState = ConnectionState.Disconnected;
		room = null;
	}

	/// <summary>
	/// In this stub the room exists at once; PUN only sends the request and joins the room later.
	/// </summary>
	public static bool CreateRoom(string name) {
		if (!connected) return false;
		room = new Room();
		return true;
	}
}

namespace ExitGames.Client.Photon {
	public class Hashtable : System.Collections.Generic.Dictionary<object, object> {
		public new object this[object key] {
			get => TryGetValue(key, out object v) ? v : null;
			set => base[key] = value;
		}
	}
}
