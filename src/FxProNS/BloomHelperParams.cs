/*
 * Holds serializable bloom settings (quality, tint, and range-limited threshold, intensity and
 * softness) that the Unity inspector can edit.
 */
using UnityEngine;

namespace FxProNS {
    [System.Serializable]
	public class BloomHelperParams {
		public EffectsQuality Quality;
		public Color BloomTint = Color.white;
		[Range(0f, 0.99f)]
		public float BloomThreshold = 0.8f;
		[Range(0f, 3f)]
		public float BloomIntensity = 1.5f;
		[Range(0.01f, 3f)]
		public float BloomSoftness = 0.5f;
	}
}
