using System;
using System.Xml.Linq;
using System.Net;
using System.Collections.Generic;

namespace Brirodor.MobileControl2
{
    /// <summary>
    /// Repository which mirrors the content of web one to the local repository.
    /// </summary>
    public class MirrorRepository : PackageRepository
    {
        private WebPackageRepository webRepository;
        private LocalPackageRepository localRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="MirrorRepository"/> class.
        /// </summary>
        /// <param name="webRepository">The web repository.</param>
        /// <param name="localRepository">The local repository.</param>
        public MirrorRepository(WebPackageRepository webRepository, LocalPackageRepository localRepository)
        {
            this.webRepository = webRepository;
            this.localRepository = localRepository;
        }

        /// <summary>
        /// Gets the packages.
        /// </summary>
        /// <returns></returns>
        public override AndroidPackageCollection GetPackages()
        {
            try
            {
                // check if local repository is older
                if (webRepository.Version > localRepository.Version)
                {
                    // download packages to remove and remove them
                    foreach (string package in webRepository.GetPackagesToBeRemoved())
                    {
                        localRepository.Remove(package);
                    }

                    // download newer packages
                    foreach (WebAndroidPackage package in webRepository.GetWebPackages())
                    {
                        int code = localRepository.GetPackageVersion(package.Name);

                        if (package.VersionCode > code)
                        {
                            package.Download();
                            localRepository.Add(package);

                        }
                    }

                    localRepository.SetVersion(webRepository.Version);
                }
            }
            catch (WebException)
            {
                // this can happen, we are offline
            }

            // return whatever we have locally
            return localRepository.GetPackages();
        }
    }
}
