/*
 * Projectile settings: the push given on impact and the blast objects used for damage.
 */
using UnityEngine;

namespace Zalritor {
	public class mgProjectile : MonoBehaviour {
		public float impactForce = 10f;
		public GameObject[] damageBlasts = new GameObject[0];
	}
}
