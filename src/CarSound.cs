using UnityEngine;

namespace Zalritor {
	public class CarSound : MonoBehaviour {
		public AudioClip sndExplode, sndJump, sndSplash, sndTurbo;
		public AudioSource sfxSrc, jumpSrc, turboSrc;
		[System.NonSerialized] public bool isTurboPlaying, isJumpPlaying;

		AudioSource src(ref AudioSource a, AudioClip clip, bool loop) {
			if (!a) a = gameObject.AddComponent<AudioSource>();
			a.clip = clip;
			a.loop = loop;
			return a;
		}

		public void explode() {
			stopTurbo();
			stopJump();
			src(ref sfxSrc, sndExplode, false).Play();
		}

		public void splash() {
			src(ref sfxSrc, sndSplash, false).Play();
		}

		public void jump() {
			src(ref jumpSrc, sndJump, false).Play();
			isJumpPlaying = true;
		}

		public void stopJump() {
			if (isJumpPlaying) jumpSrc.Stop();
			isJumpPlaying = false;
		}

		public void startTurbo() {
			if (!isTurboPlaying) src(ref turboSrc, sndTurbo, true).Play();
			isTurboPlaying = true;
		}

		public void stopTurbo() {
			if (isTurboPlaying) turboSrc.Stop();
			isTurboPlaying = false;
		}
	}
}
