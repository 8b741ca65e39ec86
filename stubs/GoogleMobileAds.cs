// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): a banner that raises its loaded
// event when it loads and keeps whether it is shown. No ad is served.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api {
	public enum AdSize { Banner }
	public enum AdPosition { Bottom }

	public class AdRequest {
		public class Builder { public AdRequest Build() => new AdRequest(); }
	}

	public class AdFailedToLoadEventArgs : EventArgs {
		public string Message;
		public override string ToString() => Message;
	}

	public class BannerView {
		// Host side: the banners created, for the example and the tests to read.
		public static readonly List<BannerView> created = new List<BannerView>();
		public readonly string adUnitId;
		public bool shown { get; private set; }
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) {
			this.adUnitId = adUnitId;
			created.Add(this);
		}

		public void LoadAd(AdRequest request) {
			if (string.IsNullOrEmpty(adUnitId)) OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "no ad unit id" });
			else OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}
		public void Show() => shown = true;
		public void Hide() => shown = false;
	}
}
