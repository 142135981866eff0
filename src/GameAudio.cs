/*
 * An empty component that the scene builder adds to the Game object.
 */
using UnityEngine;

namespace Zalritor {
	public class GameAudio : MonoBehaviour {
	}
}
