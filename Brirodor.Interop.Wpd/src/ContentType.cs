using System;

namespace Brirodor.Interop.Wpd {

    /// <summary>
    /// Content type of a device object (WPD_OBJECT_CONTENT_TYPE).
    /// </summary>
    public enum ContentType {
        Unknown,
        FunctionalObject,
        Folder,
        GenericFile,
        Application
    }

    /// <summary>
    /// Maps content types to and from their WPD GUIDs, in the order of the ContentType values.
    /// </summary>
    internal static class ContentTypeGuids {

        private static readonly Guid[] guids = {
            Guid.Empty,
            PortableDeviceConstants.WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT,
            PortableDeviceConstants.WPD_CONTENT_TYPE_FOLDER,
            PortableDeviceConstants.WPD_CONTENT_TYPE_GENERIC_FILE,
            PortableDeviceConstants.WPD_CONTENT_TYPE_PROGRAM
        };

        internal static Guid ToGuid(ContentType contentType)
        {
            return guids[(int)contentType];
        }

        internal static ContentType FromGuid(Guid guid)
        {
            int index = Array.IndexOf(guids, guid);
            return index < 0 ? ContentType.Unknown : (ContentType)index;
        }
    }
}
