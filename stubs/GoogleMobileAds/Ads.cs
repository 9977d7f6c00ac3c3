// Stand-in for Google's mobile ad service (GoogleMobileAds, GoogleMobileAds.Api): no network; a load with an
// empty ad unit id fails on the next frame, any other loads at once; a shown ad prints one line.
using System;
using UnityEngine;

#pragma warning disable CS0067 // the leaving event is never raised here

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        // Raises the failure on the next frame, as the service answers a request later.
        internal static void Raise(object ad, EventHandler<AdFailedToLoadEventArgs> failed) =>
            Engine.updaters.Add(() => { failed?.Invoke(ad, new AdFailedToLoadEventArgs()); return false; });
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class InterstitialAd
    {
        bool loaded;
        readonly string adUnitId;
        public event EventHandler<EventArgs> OnAdLoaded, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string adUnitId) => this.adUnitId = adUnitId;

        public void LoadAd(AdRequest request)
        {
            if (adUnitId == "") { AdFailedToLoadEventArgs.Raise(this, OnAdFailedToLoad); return; }
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() => loaded;

        // Shown, then closed at once.
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            Console.WriteLine("ad interstitial shown");
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() => loaded = false;
    }

    public class BannerView
    {
        readonly string adUnitId;
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) => this.adUnitId = adUnitId;

        public void LoadAd(AdRequest request)
        {
            if (adUnitId == "") AdFailedToLoadEventArgs.Raise(this, OnAdFailedToLoad);
            else OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }
        public void Show() => Console.WriteLine("ad banner shown");
        public void Destroy() => Console.WriteLine("ad banner destroyed");
    }
}
