namespace Raltero.SideLoading
{
    using Raltero.Utils;

    /// <summary>
    /// A simple container to hold information related to individual download items
    /// </summary>
    public class DownloadItemContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadItemContext"/> class
        /// </summary>
        /// <param name="ralteroAsset">raltero asset to hold reference to</param>
        /// <param name="dependencyHelper">dependency helper object</param>
        public DownloadItemContext(RalteroAsset ralteroAsset, IDependencyHelper dependencyHelper)
        {
            Validation.CheckNotNull(ralteroAsset, "ralteroAsset");
            Validation.CheckNotNull(dependencyHelper, "dependencyHelper");

            this.RalteroAsset = ralteroAsset;
            this.DependencyHelper = dependencyHelper;
        }

        /// <summary>
        /// Gets Dependency Helper object
        /// </summary>
        public IDependencyHelper DependencyHelper { get; private set; }

        /// <summary>
        /// Gets RalteroAsset dependency object
        /// </summary>
        public RalteroAsset RalteroAsset { get; private set; }
    }
}
