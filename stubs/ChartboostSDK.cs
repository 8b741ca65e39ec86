// Stand-in for the Chartboost SDK: an interstitial is there once cached, until it is shown.
// No ad is served.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK {
	public class CBLocation {
		readonly string name;
		CBLocation(string name) { this.name = name; }
		public static readonly CBLocation Default = new CBLocation("Default");
		public override string ToString() => name;
	}

	public enum CBImpressionError { NoAdFound }

	public static class Chartboost {
		static readonly HashSet<CBLocation> cached = new HashSet<CBLocation>();
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;

		public static void cacheInterstitial(CBLocation location) => cached.Add(location);
		public static bool hasInterstitial(CBLocation location) => cached.Contains(location);
		/// <summary>
		/// Only logs, where the real SDK shows an ad.
		/// </summary>
		public static void showInterstitial(CBLocation location) {
			if (cached.Remove(location)) Debug.Log("Chartboost: interstitial shown at " + location);
			else didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound);
		}
		/// <summary>
		/// Ignores its argument; the real SDK keeps the setting.
		/// </summary>
		public static void setShouldPauseClickForConfirmation(bool shouldPause) { }
		internal static void Reset() { cached.Clear(); didFailToLoadInterstitial = null; }
	}
}
