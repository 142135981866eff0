// Stand-in for CodeStage Anti-Cheat Toolkit (ObscuredInt, ObscuredFloat, SpeedHackDetector).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes {
	public struct ObscuredInt {
		int key, hidden;
		ObscuredInt(int value) { key = Random.Shared.Next(); hidden = value ^ key; }

		public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
		public static implicit operator int(ObscuredInt o) => o.hidden ^ o.key;
		public static ObscuredInt operator ++(ObscuredInt o) => (int)o + 1;
		public static ObscuredInt operator --(ObscuredInt o) => (int)o - 1;
		public override string ToString() => ((int)this).ToString();
		public override bool Equals(object obj) => obj is ObscuredInt o && (int)o == (int)this;
		public override int GetHashCode() => ((int)this).GetHashCode();
	}

	public struct ObscuredFloat {
		int key, hidden;
		ObscuredFloat(float value) { key = Random.Shared.Next(); hidden = BitConverter.SingleToInt32Bits(value) ^ key; }

		public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);
		public static implicit operator float(ObscuredFloat o) => BitConverter.Int32BitsToSingle(o.hidden ^ o.key);
		public override string ToString() => ((float)this).ToString();
		public override bool Equals(object obj) => obj is ObscuredFloat o && ((float)o).Equals((float)this);
		public override int GetHashCode() => ((float)this).GetHashCode();
	}
}

namespace CodeStage.AntiCheat.Detectors {
	public class SpeedHackDetector : UnityEngine.MonoBehaviour {
		public static bool stopped { get; private set; }
		/// <summary>
		/// This stub only sets a flag; no detection ever runs.
		/// </summary>
		public static void StopDetection() { stopped = true; }
	}
}
