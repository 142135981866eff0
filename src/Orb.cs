/*
 * Pickup: when a live entity with a player touches it, the entity absorbs it and the orb is
 * destroyed; other touches are ignored.
 */
using UnityEngine;

namespace Zalritor {
	public class Orb : MonoBehaviour {
		public float replenishHealth = 25, replenishTurbo = 25;

		void OnTriggerEnter(Collider col) {
			PlayerEntity pe = col.transform.GetComponentInParent<PlayerEntity>();
			if (pe && pe.hasPlayer && pe.isAlive) {
				pe.suckOrb(this);
				Destroy(gameObject);
			}
		}
	}
}
