using System;
using System.IO;

namespace Raltero.Api
{
	/// <summary>
	/// Performs checks to determine if the Application is a fresh install or an upgrade/reinstall of a prior version.
	/// </summary>
	public static class RalteroInstallCheck
	{
		/// <summary>
		/// Name of the install file
		/// </summary>
		public const string InstallFileName = @"raltero.install";

		/// <summary>
		/// Performs a check to make sure this is an install or update
		/// </summary>
		/// <param name="installPath">the full installation path</param>
		/// <param name="appVersion">The current application version</param>
		/// <param name="priorVersion">return prior version if known</param>
		/// <returns>RalteroInstallState</returns>
		public static RalteroInstallState PerformRalteroInstallCheck(string installPath, Version appVersion, out Version priorVersion)
		{
		    Raltero.Utils.Validation.CheckString(installPath, "installPath");
			
			priorVersion = null;
            var result = RalteroInstallState.Normal;
		    var installFile = Path.Combine(installPath, InstallFileName);

		    // Check for install file
            if (!InstallFileExists(installFile))
            {
                // NOTE! We can't tell between a completely fresh install and an upgrade. The ways to check require OS calls
                // and we don't want to do that as that would be platform specific, so we will assume these are equilivent
                // operations for now
                CreateInstall(installPath, appVersion);
                result = RalteroInstallState.Install;
            }
            else 
            {
                // Read the install file if it exists
                priorVersion = ReadInstallFile(installFile);

                // If we read a version and it doesn't match the apps version, this is an upgrade/reinstall
                if (priorVersion != appVersion)
                {
                    // Update the version in the install file
                    CreateInstallFile(installFile, appVersion);
                    result = RalteroInstallState.Upgrade;
                }
            }
            return result;
		}

        #region Install File Management

        /// <summary>
        /// Creates a new install directory/file
        /// </summary>
        /// <param name="installPath">The physical installation path</param>
        /// <param name="appVersion">The current application version</param>
        private static void CreateInstall(string installPath, Version appVersion)
        {
            // The install directory does not exist, then create it
            if (!Directory.Exists(installPath))
                Directory.CreateDirectory(installPath);

            // Create the new install file
            CreateInstallFile(Path.Combine(installPath, InstallFileName), appVersion);
        }

        /// <summary>
        /// Checks to see if the install exists
        /// </summary>
        /// <param name="installFile">the full path of the install file</param>
        /// <returns>true if it exists; otherwise false</returns>
        private static bool InstallFileExists(string installFile)
        {
            return File.Exists(installFile);
        }

        /// <summary>
        /// Creates an install file
        /// </summary>
        /// <param name="installFile">the full path of the install file</param>
        /// <param name="appVersion">The current application version</param>
        private static void CreateInstallFile(string installFile, Version appVersion)
        {
            // Delete the file if it already exists
            if (File.Exists(installFile))
                File.Delete(installFile);

            var writer = File.CreateText(installFile);
            try
            {
                // Write the installed app version (as the file is blank, this is the only entry)
                writer.Write(appVersion.ToString());
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Reads the install file for the previously installed version
        /// </summary>
        /// <param name="installFile">the full path of the install file</param>
        public static Version ReadInstallFile(string installFile)
        {
            var reader = File.OpenText(installFile);
            try
            {
                Version version;
                return Version.TryParse(reader.ReadToEnd(), out version) ? version : null;
            }
            finally
            {
                reader.Close();
            }
        }

        #endregion
    }
}
