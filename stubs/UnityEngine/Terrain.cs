// Stand-in for Unity's UnityEngine.Terrain and TerrainData: a flat or height-sampled field (the engine can't be had here).
using System;

namespace UnityEngine {
	public sealed class Terrain : Behaviour {
		public TerrainData terrainData;
		public static Terrain activeTerrain {
			get {
				foreach (var t in FindObjectsOfType<Terrain>()) if (t.enabled) return t;
				return null;
			}
		}
		public float SampleHeight(Vector3 worldPosition) {
			if (terrainData?.height == null) return 0;
			Vector3 o = transform.position;
			return terrainData.height(worldPosition.x - o.x, worldPosition.z - o.z);
		}
	}

	public sealed class TerrainData : Object {
		public Vector3 size = new Vector3(1000, 600, 1000);
		public Func<float, float, float> height;
	}
}
