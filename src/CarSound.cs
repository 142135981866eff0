/*
 * Plays car sounds through up to three AudioSources that src creates on first use. splash and
 * explode share sfxSrc, and explode stops jump and turbo first. Turbo loops, and a start call
 * while it is playing is ignored.
 */
using UnityEngine;

namespace Zalritor {
	public class CarSound : MonoBehaviour {
		public AudioSource sfxSrc;
		AudioSource jumpSrc, turboSrc;

		AudioSource src(ref AudioSource a) {
			if (!a) a = gameObject.AddComponent<AudioSource>();
			return a;
		}

		public void explode() {
			stopTurbo();
			stopJump();
			src(ref sfxSrc).Play();
		}

		public void splash() {
			src(ref sfxSrc).Play();
		}

		public void jump() {
			src(ref jumpSrc).Play();
		}

		public void stopJump() {
			if (jumpSrc) jumpSrc.Stop();
		}

		public void startTurbo() {
			if (turboSrc && turboSrc.isPlaying) return;
			src(ref turboSrc).loop = true;
			turboSrc.Play();
		}

		public void stopTurbo() {
			if (turboSrc) turboSrc.Stop();
		}
	}
}
