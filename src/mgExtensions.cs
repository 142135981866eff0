/*
 * Small helpers: web request text and error checks, Vector3 tweaks, posing a transform from a
 * PosRot, apparent velocity, random offsets and nickname filtering.
 */
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Zalritor {
	public static class mgExtensions {
		public static string text(this UnityWebRequest www) { return www.downloadHandler.text; }
		public static bool hasError(this UnityWebRequest www) { return www.error != null; }
		/// <summary>
		/// No bytes gives an empty string; otherwise the body is decoded as UTF-8.
		/// </summary>
		public static string text(this WWW www) { return www.bytes == null ? "" : Encoding.UTF8.GetString(www.bytes); }
		public static bool hasError(this WWW www) { return www.error != null; }
		public static bool isFinished(this WWW www) { return www.isDone; }

		/// <summary>
		/// Vector3 is a struct, so these return an altered copy and leave the caller's value
		/// unchanged.
		/// </summary>
		public static Vector3 newX(this Vector3 v, float x) { v.x = x; return v; }
		public static Vector3 newY(this Vector3 v, float y) { v.y = y; return v; }
		public static Vector3 ClampY0(this Vector3 v) { v.y = 0; return v; }
		public static float DistTo(this Vector3 a, Vector3 b) { return Vector3.Distance(a, b); }
		public static void match(this Transform t, PosRot pr) { t.position = pr.pos; t.rotation = pr.rot; }
		public static bool GetActive(this GameObject go) { return go.activeSelf; }

		public static Vector3 apparentVel(this Rigidbody rb, Vector3 prevPos) {
			// Distance moved since prevPos over one fixed step: 0.2 units with a 0.02 step gives
			// 10 per second.
			return (rb.position - prevPos) / Time.fixedDeltaTime;
		}

		public static Vector3 rnd(Vector3 v, float scale, bool flat) {
			return new Vector3(Random.Range(-scale, scale) * v.x, flat ? 0 : Random.Range(-scale, scale) * v.y, Random.Range(-scale, scale) * v.z);
		}

		public static string CleanNickname(this string s) {
			// Keeps letters, digits, space, hyphen, underscore and dot: "Bob!#1" gives "Bob1".
			return new string(s.Where(c => char.IsLetterOrDigit(c) || " -_.".IndexOf(c) >= 0).ToArray());
		}
	}
}
