/*
 * Sets up the update application's object graph. The constructor resolves a package folder under
 * the all-users application data folder, creates it with an extra access rule on first run, and
 * builds the package repository from the remote URI and that folder. MainViewModel builds the
 * shell view model lazily on first read and hands it the shared device manager, message service
 * and both repositories. Dispose releases the shell and the device manager and sets them to null,
 * so a second call does nothing.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Brirodor.Interop.Wpd;
using Brirodor.Mvvm.View;
using Brirodor.Mvvm.ViewModel;
using Brirodor.MobileControl2.Update.ViewModel;


namespace Brirodor.MobileControl2.Update
{
    public sealed class Bootstrapper: IDisposable
    {
        private string applicationName;
        private string deviceName;
        private string deviceID;
        /// <summary>
        /// Created with the bootstrapper, shared with the shell view model, and disposed only in
        /// Dispose.
        /// </summary>
        private PortableDeviceManager manager = new PortableDeviceManager();
        private PackageRepository packageRepository;
        private PackageRepository fallbackRepository;
        private IMessageService messageService = new MessageBoxService();
        private ShellBase mainViewModel;


        public Bootstrapper(string applicationName, string deviceName, string deviceID,
                            Uri remoteUri, string localPath, PackageRepository fallbackRepository)
        {
            this.deviceName = deviceName;
            this.deviceID = deviceID;

            // localPath is combined with the all-users application data folder; if localPath were
            // rooted, Path.Combine would return localPath unchanged.
            string programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string fullPath = Path.Combine(programDataPath, localPath);

            // Create local package directory when first use this application.
            if (!Directory.Exists(fullPath))
            {
                CreateDirectoryWithAcls(fullPath);
            }
            
            this.applicationName = applicationName;
            // Remote packages come from remoteUri and local ones from the folder resolved above,
            // and MirrorRepository combines the two.
            this.packageRepository = new MirrorRepository(new WebPackageRepository(remoteUri), new LocalPackageRepository(fullPath));
            this.fallbackRepository = fallbackRepository;
        }

        public ShellBase  MainViewModel
        {
            get
            {
                // Built once on first access; later reads return the same instance until Dispose
                // clears it.
                if (mainViewModel == null)
                {
                    mainViewModel = new MainViewModel(messageService, manager, packageRepository, fallbackRepository, deviceName, deviceID);
                    mainViewModel.ApplicationName = applicationName;
                }
                return mainViewModel;
            }
        }

        public void Dispose()
        {
            if (mainViewModel != null)
            {
                mainViewModel.Dispose();
                mainViewModel = null;
            }

            if (manager != null)
            {
                manager.Dispose();
                manager = null;
            }
        }

        /// <summary>
        /// Creates the folder, then adds an Allow rule for the Everyone group (the world SID) with
        /// the listed rights, inherited by subfolders and files, so those rights apply to every
        /// account that uses the shared package folder.
        /// </summary>
        private static void CreateDirectoryWithAcls(string path)
        {
            // Create local package directory when first use this application.
            Directory.CreateDirectory(path);

            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            DirectorySecurity acl = directoryInfo.GetAccessControl();

            SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            FileSystemAccessRule everyoneRule = new FileSystemAccessRule(everyone,
                            FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow);

            // AddAccessRule changes only the in-memory security descriptor; nothing reaches the
            // disk until SetAccessControl is called.
            acl.AddAccessRule(everyoneRule);

            directoryInfo.SetAccessControl(acl);
        }
    }
}
