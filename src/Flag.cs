/*
 * Remembers its starting parent and pose at Awake. attachTo parents the flag to an entity at that
 * entity's flagPos and announces the carrier. drop detaches the flag and restores its home pose.
 */
using UnityEngine;

namespace Zalritor {
	public class Flag : MonoBehaviour {
		public PlayerEntity ownerPentity;
		Transform homeParent;
		PosRot home;

		void Awake() {
			homeParent = transform.parent;
			home = new PosRot(transform.position, transform.rotation);
		}

		public void attachTo(PlayerEntity pe, string reason) {
			print(name + " attachTo " + pe.player.nickname + " (" + reason + ")");
			ownerPentity = pe;
			pe.flagAttached = this;
			transform.parent = pe.tf;
			transform.localPosition = pe.flagPos;
			transform.localRotation = Quaternion.identity;
			// "flag-blue" becomes "blue".
			Game.s.inform(pe.player.nickname + " has the " + name.Replace("flag-", "") + " flag!");
		}

		public void drop(string reason) {
			print(name + " drop (" + reason + ")");
			// The owner's link is cleared only if it still points to this flag.
			if (ownerPentity && ownerPentity.flagAttached == this) ownerPentity.flagAttached = null;
			ownerPentity = null;
			transform.parent = homeParent;
			transform.match(home);
		}
	}
}
