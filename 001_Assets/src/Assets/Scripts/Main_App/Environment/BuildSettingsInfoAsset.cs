using UnityEngine;

namespace Ixviro.V1_1
{
	// What the build recorded about itself. Inst: the player's own settings where no asset was set
	// (no source revision known: svnRevision -1).
	public class BuildSettingsInfoAsset : ScriptableObject
	{
		static BuildSettingsInfoAsset inst;

		public string bundleVersion;
		public string bundleIdentifier;
		public string productName;
		public int svnRevision = -1;
		public string svnBranch = string.Empty;
		public string[] scriptCompilationDefines = new string[0];

		public static BuildSettingsInfoAsset Inst
		{
			get
			{
				if (inst == null)
				{
					inst = CreateInstance<BuildSettingsInfoAsset>();
					inst.bundleVersion = Application.version;
					inst.bundleIdentifier = Application.identifier;
					inst.productName = Application.productName;
				}
				return inst;
			}
		}

		// bundleVersion.svnRevision
		public string Version
		{
			get { return bundleVersion + "." + svnRevision; }
		}
	}
}
