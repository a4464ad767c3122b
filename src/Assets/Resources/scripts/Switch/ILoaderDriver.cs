using UnityEngine;

/// <summary>
/// How one asset bundle is fetched, for the Loader: each location of the build configuration
/// (valbezo.authoring.asset.bundle.location.N) has its driver (LoaderApkReader, LoaderGartaro,
/// LoaderGooglePlay, LoaderDefault), which builds the bundle's address and starts its download.
/// </summary>
public interface ILoaderDriver
{
    /// <summary>
    /// Starts loading the bundle and returns its download, or null when the bundle's address cannot be built.
    /// </summary>
    WWW LoadAssetBundle(string sAssetBundleName, int iAssetBundleVersion);

    /// <summary>
    /// Tries again after a failed load. Returns false when this driver cannot retry; otherwise
    /// completionCallback is called once the Loader may load the bundles again.
    /// </summary>
    bool Retry(System.Action completionCallback);
}
