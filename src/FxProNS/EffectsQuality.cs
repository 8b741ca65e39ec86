/*
 * Names three effect quality levels, ordered from Low to High.
 */
namespace FxProNS {
	public enum EffectsQuality {
		Low,
		Normal,
		High
	}
}
