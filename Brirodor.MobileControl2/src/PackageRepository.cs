namespace Brirodor.MobileControl2
{
    /// <summary>
    /// Repository of Android packages.
    /// </summary>
    public abstract class PackageRepository
    {
        /// <summary>
        /// Gets the packages.
        /// </summary>
        /// <returns></returns>
        public abstract AndroidPackageCollection GetPackages();

        /// <summary>
        /// Only subclasses construct repositories; each supplies its own GetPackages.
        /// </summary>
        protected PackageRepository()
        {
        }
    }
}
