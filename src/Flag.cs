using UnityEngine;

namespace Zalritor {
	public class Flag : MonoBehaviour {
		public PlayerEntity ownerPentity;
		Transform homeParent;
		Vector3 homePos;
		Quaternion homeRot;

		void Awake() {
			homeParent = transform.parent;
			homePos = transform.position;
			homeRot = transform.rotation;
		}

		public void attachTo(PlayerEntity pe, string reason) {
			print(name + " attachTo " + pe.player.nickname + " (" + reason + ")");
			ownerPentity = pe;
			pe.flagAttached = this;
			transform.parent = pe.tf;
			transform.localPosition = pe.flagPos;
			transform.localRotation = Quaternion.identity;
			Game.s.inform(pe.player.nickname + " has the " + name.Replace("flag-", "") + " flag!");
		}

		public void drop(string reason) {
			print(name + " drop (" + reason + ")");
			if (ownerPentity && ownerPentity.flagAttached == this) ownerPentity.flagAttached = null;
			ownerPentity = null;
			transform.parent = homeParent;
			transform.position = homePos;
			transform.rotation = homeRot;
		}
	}
}
