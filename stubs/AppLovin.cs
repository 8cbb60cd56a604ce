// Stand-in for the AppLovin ad SDK: no ad network; each call prints one line.
using System;

public static class AppLovin
{
	public static void InitializeSdk() => Console.WriteLine("ad: sdk initialised");
	public static void ShowInterstitial() => Console.WriteLine("ad: interstitial shown");
}
