/*
 * Keeps one persistent AdMob manager that loads and shows a bottom banner and a full-screen
 * interstitial ad. Start initializes the SDK and preloads an interstitial. Other scripts call the
 * static instance to show or remove ads. Event handlers reload the interstitial after it closes,
 * leaves the app or fails, and show the banner once it loads. Resuming the app tries to show an
 * interstitial.
 */
using UnityEngine;

using GoogleMobileAds.Api;

using GoogleMobileAds;

public class AdmobAds : MonoBehaviour
{

    string appID = "YOUR_ADMOB_APP_ID";
    string bannerID = "YOUR_ADMOB_BANNER_ID";
    string interstitialID = "YOUR_ADMOB_INTERSTITIAL_ID";

    public bool testDevice = false;

    BannerView banner;
    InterstitialAd interstitial;

    public static AdmobAds instance;

    void Awake()
    {
        // A second copy, for example from reloading the scene that holds this object, destroys
        // itself, so only the first instance survives scene changes.
        if (instance == null) { instance = this; DontDestroyOnLoad(gameObject); } else Destroy(gameObject);
    }

    void Start()
    {
        //APAPPIDNYA
        MobileAds.Initialize(appID);
        RequestInterstitial();
    }

    public void DestroyBanner()
    {
        //DESTROY BANNER
        if (banner != null) banner.Destroy();
    }

    public void ShowInterstitial()
    {
        if (interstitial == null) return;
        if (interstitial.IsLoaded())
        {
            interstitial.Show();
        }
    }

    public void RequestAndShowBanner()
    {
        // Removing the previous banner first means repeated calls, including retries after a
        // failure, leave only one banner alive.
        if (banner != null) banner.Destroy();
        //IDNYA DI SINI
        banner = new BannerView(bannerID, AdSize.SmartBanner, AdPosition.Bottom);

        // Add Event Handlers

        banner.OnAdLoaded += banner_OnAdLoaded;
        banner.OnAdFailedToLoad += banner_OnAdFailedToLoad;

        // Load a banner
        AdRequest request;
        if (testDevice) request = new AdRequest.Builder()
            .AddTestDevice("SIMULATOR")      // Emulator
            .AddTestDevice("YOUR_TEST_DEVICE_ID")
             .Build();
        else request = new AdRequest.Builder().Build();

        // Loading does not show the banner; banner_OnAdLoaded shows it once an ad arrives.
        banner.LoadAd(request);
    }

    void RequestInterstitial()
    {
        // Each request replaces the previous interstitial object.
        if (interstitial != null) interstitial.Destroy();
        interstitial = new InterstitialAd(interstitialID);

        // Add Event Handlers

        interstitial.OnAdClosed += interstitial_OnAdClosed;
        interstitial.OnAdFailedToLoad += interstitial_OnAdFailedToLoad;
        interstitial.OnAdLeavingApplication += interstitial_OnAdLeavingApplication;

        AdRequest request;
        if (testDevice) request = new AdRequest.Builder()
           .AddTestDevice("SIMULATOR")      // Emulator
           .AddTestDevice("YOUR_TEST_DEVICE_ID")// My test device.
           .Build();
        else request = new AdRequest.Builder().Build();

        interstitial.LoadAd(request);
    }

    /// <summary>
    /// A failure sends a fresh request straight away, repeating until a banner loads.
    /// </summary>
    void banner_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        //TRY LOADING BANNER AGAIN
        RequestAndShowBanner();
    }

    void banner_OnAdLoaded(object sender, System.EventArgs e)
    {
        //SHOW BANNER
        banner.Show();
    }

    void interstitial_OnAdLeavingApplication(object sender, System.EventArgs e)
    {
        RequestInterstitial();
    }

    void interstitial_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        //TRY LOADING INTERSTITIAL AGAIN
        RequestInterstitial();
    }

    /// <summary>
    /// The closed ad is replaced with a fresh one so the next ShowInterstitial has an ad ready.
    /// </summary>
    void interstitial_OnAdClosed(object sender, System.EventArgs e)
    {
        //REQUEST NEW INTERSTITIAL
        RequestInterstitial();
    }

    void OnApplicationPause(bool isPaused)
    {
        // isPaused is false when the app resumes, so an interstitial is attempted on every return
        // to the app.
        if (!isPaused)
        {
            ShowInterstitial();
        }
    }
}
