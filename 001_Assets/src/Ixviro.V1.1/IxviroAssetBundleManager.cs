using System;

namespace Ixviro.V1_1
{
	// The game's asset bundles: the manifest bundle (manifestAssetBundleName) names the bundles each one depends on.
	// This build takes its assets from Resources and loads no bundle: no manifest is awaited, so the dependencies are
	// ready and none is named; no bundle is held (or fails to load).
	public static class IxviroAssetBundleManager
	{
		public const string manifestAssetBundleName = "AssetBundles";

		// a bundle that failed to load, by name
		public static event Action<string> globalFailureCallback;

		public static bool AreDependenciesReady()
		{
			return true;
		}

		public static string[] GetAllDependencies(string bundleName)
		{
			return new string[0];
		}

		public static void UnloadAll()
		{
		}
	}
}
