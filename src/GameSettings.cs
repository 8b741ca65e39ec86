/// <summary>
/// Static configuration strings used by other scripts: package and bundle identifiers, app name,
/// in-app product ids, leaderboard and banner ids, and store, share and website links. The rate and
/// share links are built from AndroidPackageIdentifier or kAppleAppID when the class first
/// initializes. Static initializers run in declaration order, so those sources must stay above the
/// links. Reassigning an identifier later does not change links that are already built.
/// </summary>
public static class GameSettings {
    public static string AndroidPackageIdentifier = "com.cytenex.arcticcrossng";
    public static string iOSBundleIdentifier = "com.cytenex.arcticcrossng";

    public static string ApplicationName = "Arctic Crosy";
    public static string leaderboardid = "YOUR_LEADERBOARD_ID";
    public static string removeads_inapp_id = "arctic_removeads";
    public static string buycoins_inapp_id = "arctic_25coins";
    public static string admob_banner_id = "YOUR_ADMOB_BANNER_ID";


    public static string kAppleAppID = "YOUR_APPLE_APP_ID";

    public static string AndroidRateLink = "market://details?id=" + AndroidPackageIdentifier;
	public static string iOSRateLink = "itms-apps://itunes.apple.com/app/id"+kAppleAppID;

    public static string iOSMoreGamesLink = "itms-apps://itunes.apple.com/app/idYOUR_MORE_GAMES_APP_ID";
    public static string iAndroidMoreGamesLink = "market://details?id=com.cytenex.bridgesyeah";
    public static string WP8MoreGamesLink = "http://www.windowsphone.com/en-us/store/app/tower-of-girls/YOUR_WP8_APP_ID";

    public static string WebsiteLink = "http://game-era.example";
    public static string AndroidShareLink = "market://details?id=" + AndroidPackageIdentifier;
	public static string iOSShareLink = "itms-apps://itunes.apple.com/app/id"+kAppleAppID;
}
