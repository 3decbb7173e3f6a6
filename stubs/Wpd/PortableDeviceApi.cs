// STAND-IN for the native Windows Portable Devices API (the COM interfaces and constants of
// PortableDeviceApi.h and PortableDevice.h) and for the devices behind it, which can't be had
// here. Compiled into Brirodor.Interop.Wpd in place of the native API. Only the members that
// Brirodor.Interop.Wpd calls are declared, in a simplified form; the values of the constants are
// this stand-in's own.
//
// A connected device is a folder under the directory that the environment variable WPD_DEVICES
// names; the folder's name is its PnP device ID, and its file device.xml gives its properties:
//     <device manufacturer="BRIRODOR" description="..." friendlyName="..."/>
// Each other subfolder is a storage; the folders and files below are the device's objects. An
// object's ID is its path below the device folder, with '/' between the names. A storage reads as
// a functional object, a folder as a folder and a file as a generic file, whatever it was
// uploaded as. A device folder that disappears while its device is open is reported to the
// callback registered for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

internal struct PROPERTYKEY
{
    public Guid fmtid;
    public uint pid;

    public PROPERTYKEY(Guid fmtid, uint pid)
    {
        this.fmtid = fmtid;
        this.pid = pid;
    }
}

internal static class PortableDeviceConstants
{
    public const string WPD_DEVICE_OBJECT_ID = "DEVICE";

    public const uint PORTABLE_DEVICE_DELETE_NO_RECURSION = 0;
    public const uint PORTABLE_DEVICE_DELETE_WITH_RECURSION = 1;

    private static readonly Guid WPD_OBJECT_PROPERTIES = new Guid("9fcb81b6-1e31-4281-b799-a330f091985a");
    public static readonly PROPERTYKEY WPD_OBJECT_NAME = new PROPERTYKEY(WPD_OBJECT_PROPERTIES, 1);
    public static readonly PROPERTYKEY WPD_OBJECT_ORIGINAL_FILE_NAME = new PROPERTYKEY(WPD_OBJECT_PROPERTIES, 2);
    public static readonly PROPERTYKEY WPD_OBJECT_CONTENT_TYPE = new PROPERTYKEY(WPD_OBJECT_PROPERTIES, 3);

    public static readonly Guid WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT = new Guid("d56566ed-af80-4ef2-9399-1bb5fe253b2e");
    public static readonly Guid WPD_CONTENT_TYPE_FOLDER = new Guid("9fce73a1-dea6-418f-b626-8f241e1c18a3");
    public static readonly Guid WPD_CONTENT_TYPE_GENERIC_FILE = new Guid("93ea7784-ca82-4599-b30a-7dc0822b693c");
    public static readonly Guid WPD_CONTENT_TYPE_PROGRAM = new Guid("aad2d06b-abb5-48e0-9162-359b4a7b5591");

    public static readonly Guid WPD_EVENT_DEVICE_REMOVED = new Guid("8f2ce8f7-2408-4e36-b24d-3b2418cdc62a");

    // HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND): no such device or object.
    internal const int E_NOT_FOUND = unchecked((int)0x80070002);
}

/// <summary>
/// Native objects of this stand-in: one pointer-sized cell, allocated like a COM object, holding a
/// handle to the object's managed state.
/// </summary>
internal static unsafe class NativeObject
{
    internal static void* Create(object state)
    {
        IntPtr* cell = (IntPtr*)Marshal.AllocHGlobal(IntPtr.Size);
        *cell = GCHandle.ToIntPtr(GCHandle.Alloc(state));
        return cell;
    }

    internal static object State(IntPtr handle)
    {
        return GCHandle.FromIntPtr(handle).Target;
    }

    internal static uint Release(void* self)
    {
        GCHandle.FromIntPtr(*(IntPtr*)self).Free();
        Marshal.FreeHGlobal(new IntPtr(self));
        return 0;
    }

    internal static char* ToCoTaskMem(string value)
    {
        return value == null ? null : (char*)Marshal.StringToCoTaskMemUni(value);
    }

    internal static char** ToCoTaskMem(IList<string> values)
    {
        char** array = (char**)Marshal.AllocCoTaskMem(Math.Max(1, values.Count) * IntPtr.Size);
        for (int i = 0; i < values.Count; i++)
        {
            array[i] = ToCoTaskMem(values[i]);
        }
        return array;
    }

    internal static string DevicePath(string pnpDeviceID)
    {
        return Path.Combine(Environment.GetEnvironmentVariable("WPD_DEVICES") ?? "", pnpDeviceID);
    }
}

/// <summary>
/// Stands in for IPortableDeviceManager: the devices found by the last refresh.
/// </summary>
internal unsafe struct IPortableDeviceManager
{
    private IntPtr state;

    private List<XElement> Devices
    {
        get { return (List<XElement>)NativeObject.State(state); }
    }

    /// <summary>
    /// Stands in for CoCreateInstance(CLSID_PortableDeviceManager).
    /// </summary>
    internal static int Create(IPortableDeviceManager** manager)
    {
        *manager = (IPortableDeviceManager*)NativeObject.Create(new List<XElement>());
        return (*manager)->RefreshDeviceList();
    }

    internal int RefreshDeviceList()
    {
        var found = new List<XElement>();
        string root = Environment.GetEnvironmentVariable("WPD_DEVICES");
        if (!String.IsNullOrEmpty(root) && Directory.Exists(root))
        {
            foreach (string folder in Directory.GetDirectories(root).OrderBy(f => f, StringComparer.Ordinal))
            {
                string xml = Path.Combine(folder, "device.xml");
                if (File.Exists(xml))
                {
                    XElement device = XDocument.Load(xml).Root;
                    device.SetAttributeValue("id", Path.GetFileName(folder));
                    found.Add(device);
                }
            }
        }

        lock (Devices)
        {
            Devices.Clear();
            Devices.AddRange(found);
        }
        return 0;
    }

    /// <summary>
    /// The PnP IDs of the devices: a CoTaskMem array of CoTaskMem strings, all owned by the caller.
    /// </summary>
    internal int GetDevices(char*** pnpDeviceIDs, uint* count)
    {
        lock (Devices)
        {
            *pnpDeviceIDs = NativeObject.ToCoTaskMem(Devices.Select(d => (string)d.Attribute("id")).ToList());
            *count = (uint)Devices.Count;
        }
        return 0;
    }

    internal int GetDeviceManufacturer(char* pnpDeviceID, char** value)
    {
        return GetDeviceProperty(pnpDeviceID, "manufacturer", value);
    }

    internal int GetDeviceDescription(char* pnpDeviceID, char** value)
    {
        return GetDeviceProperty(pnpDeviceID, "description", value);
    }

    internal int GetDeviceFriendlyName(char* pnpDeviceID, char** value)
    {
        return GetDeviceProperty(pnpDeviceID, "friendlyName", value);
    }

    internal uint Release()
    {
        fixed (IPortableDeviceManager* self = &this)
        {
            return NativeObject.Release(self);
        }
    }

    private int GetDeviceProperty(char* pnpDeviceID, string name, char** value)
    {
        string id = new string(pnpDeviceID);
        lock (Devices)
        {
            XElement device = Devices.FirstOrDefault(d => (string)d.Attribute("id") == id);
            if (device == null)
            {
                return PortableDeviceConstants.E_NOT_FOUND;
            }
            *value = NativeObject.ToCoTaskMem((string)device.Attribute(name) ?? "");
        }
        return 0;
    }
}

/// <summary>
/// Stands in for IPortableDevice: a connection to one device folder, which is watched for removal
/// while a callback is registered.
/// </summary>
internal unsafe struct IPortableDevice
{
    private IntPtr state;

    private sealed class Connection
    {
        public string Path;
        public Timer Watch;
        public IPortableDeviceEventCallback* Callback;

        public void Poll(object unused)
        {
            IPortableDeviceEventCallback* callback;
            lock (this)
            {
                if (Watch == null)
                {
                    return;
                }
                if (Directory.Exists(Path))
                {
                    Watch.Change(100, Timeout.Infinite);
                    return;
                }
                StopWatch();
                callback = Callback;
            }
            callback->OnEvent(PortableDeviceConstants.WPD_EVENT_DEVICE_REMOVED);
        }

        public void StopWatch()
        {
            lock (this)
            {
                if (Watch != null)
                {
                    Watch.Dispose();
                    Watch = null;
                }
            }
        }
    }

    private Connection Self
    {
        get { return (Connection)NativeObject.State(state); }
    }

    /// <summary>
    /// Stands in for CoCreateInstance(CLSID_PortableDeviceFTM).
    /// </summary>
    internal static int Create(IPortableDevice** device)
    {
        *device = (IPortableDevice*)NativeObject.Create(new Connection());
        return 0;
    }

    /// <summary>
    /// Opens the device; the desired access (WPD_CLIENT_DESIRED_ACCESS) is not checked.
    /// </summary>
    internal int Open(char* pnpDeviceID, uint desiredAccess)
    {
        string path = NativeObject.DevicePath(new string(pnpDeviceID));
        if (!File.Exists(System.IO.Path.Combine(path, "device.xml")))
        {
            return PortableDeviceConstants.E_NOT_FOUND;
        }
        Self.Path = path;
        return 0;
    }

    internal int Content(IPortableDeviceContent** content)
    {
        *content = (IPortableDeviceContent*)NativeObject.Create(Self.Path);
        return 0;
    }

    /// <summary>
    /// Registers the callback, which hears of the device's removal; the cookie is a CoTaskMem
    /// string owned by the caller.
    /// </summary>
    internal int Advise(IPortableDeviceEventCallback* callback, char** cookie)
    {
        Connection connection = Self;
        lock (connection)
        {
            connection.Callback = callback;
            connection.Watch = new Timer(connection.Poll, null, 100, Timeout.Infinite);
        }
        *cookie = NativeObject.ToCoTaskMem(connection.Path);
        return 0;
    }

    internal int Unadvise(char* cookie)
    {
        Self.StopWatch();
        return 0;
    }

    internal int Close()
    {
        Self.StopWatch();
        return 0;
    }

    internal uint Release()
    {
        fixed (IPortableDevice* self = &this)
        {
            return NativeObject.Release(self);
        }
    }
}

/// <summary>
/// Stands in for IPortableDeviceContent together with the IPortableDeviceProperties it hands out:
/// the objects below one device folder.
/// </summary>
internal unsafe struct IPortableDeviceContent
{
    private IntPtr state;

    private string DevicePath
    {
        get { return (string)NativeObject.State(state); }
    }

    /// <summary>
    /// The IDs of the parent's children (for WPD_DEVICE_OBJECT_ID, the storages): a CoTaskMem
    /// array of CoTaskMem strings, all owned by the caller.
    /// </summary>
    internal int EnumObjects(char* parentObjectID, char*** objectIDs, uint* count)
    {
        string parent = new string(parentObjectID);
        string path = parent == PortableDeviceConstants.WPD_DEVICE_OBJECT_ID ? DevicePath : PathOf(parent);
        if (!Directory.Exists(path))
        {
            return PortableDeviceConstants.E_NOT_FOUND;
        }

        IEnumerable<string> children = Directory.GetDirectories(path);
        if (parent != PortableDeviceConstants.WPD_DEVICE_OBJECT_ID)
        {
            children = children.Concat(Directory.GetFiles(path));
        }
        List<string> ids = children
            .Select(c => Path.GetFileName(c))
            .OrderBy(c => c, StringComparer.Ordinal)
            .Select(c => parent == PortableDeviceConstants.WPD_DEVICE_OBJECT_ID ? c : parent + "/" + c)
            .ToList();

        *objectIDs = NativeObject.ToCoTaskMem(ids);
        *count = (uint)ids.Count;
        return 0;
    }

    /// <summary>
    /// Stands in for IPortableDeviceProperties.GetValues: fills values, one for each key, with
    /// CoTaskMem strings owned by the caller (null where the object has no such property); a
    /// content type is written as its GUID.
    /// </summary>
    internal int GetValues(char* objectID, IPortableDeviceKeyCollection* keys, char** values)
    {
        string id = new string(objectID);
        string path = PathOf(id);
        bool isFolder = Directory.Exists(path);
        if (!isFolder && !File.Exists(path))
        {
            return PortableDeviceConstants.E_NOT_FOUND;
        }

        uint count;
        keys->GetCount(&count);
        for (uint i = 0; i < count; i++)
        {
            PROPERTYKEY key;
            keys->GetAt(i, &key);
            string value = null;
            if (key.Equals(PortableDeviceConstants.WPD_OBJECT_NAME))
            {
                value = isFolder ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
            }
            else if (key.Equals(PortableDeviceConstants.WPD_OBJECT_ORIGINAL_FILE_NAME) && !isFolder)
            {
                value = Path.GetFileName(path);
            }
            else if (key.Equals(PortableDeviceConstants.WPD_OBJECT_CONTENT_TYPE))
            {
                Guid type = !isFolder ? PortableDeviceConstants.WPD_CONTENT_TYPE_GENERIC_FILE
                    : id.IndexOf('/') < 0 ? PortableDeviceConstants.WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT
                    : PortableDeviceConstants.WPD_CONTENT_TYPE_FOLDER;
                value = type.ToString("B");
            }
            values[i] = NativeObject.ToCoTaskMem(value);
        }
        return 0;
    }

    /// <summary>
    /// Deletes the objects; a folder with content only with PORTABLE_DEVICE_DELETE_WITH_RECURSION.
    /// </summary>
    internal int Delete(uint options, char** objectIDs, uint count)
    {
        for (uint i = 0; i < count; i++)
        {
            string path = PathOf(new string(objectIDs[i]));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            else if (Directory.Exists(path))
            {
                Directory.Delete(path, options == PortableDeviceConstants.PORTABLE_DEVICE_DELETE_WITH_RECURSION);
            }
            else
            {
                return PortableDeviceConstants.E_NOT_FOUND;
            }
        }
        return 0;
    }

    /// <summary>
    /// Writes the data into a new file named originalFileName in the parent folder; the object's
    /// name and content type follow from the file, as for every object. The new ID is a CoTaskMem
    /// string owned by the caller.
    /// </summary>
    internal int CreateObjectWithPropertiesAndData(char* parentObjectID, char* objectName,
        char* originalFileName, Guid* contentType, byte* data, uint size, char** objectID)
    {
        string parent = new string(parentObjectID);
        string path = PathOf(parent);
        if (!Directory.Exists(path))
        {
            return PortableDeviceConstants.E_NOT_FOUND;
        }

        string fileName = new string(originalFileName);
        using (var file = new FileStream(Path.Combine(path, fileName), FileMode.CreateNew))
        using (var source = new UnmanagedMemoryStream(data, size))
        {
            source.CopyTo(file);
        }
        *objectID = NativeObject.ToCoTaskMem(parent + "/" + fileName);
        return 0;
    }

    internal uint Release()
    {
        fixed (IPortableDeviceContent* self = &this)
        {
            return NativeObject.Release(self);
        }
    }

    private string PathOf(string objectID)
    {
        return Path.Combine(DevicePath, objectID.Replace('/', Path.DirectorySeparatorChar));
    }
}

/// <summary>
/// Stands in for IPortableDeviceKeyCollection.
/// </summary>
internal unsafe struct IPortableDeviceKeyCollection
{
    private IntPtr state;

    private List<PROPERTYKEY> Keys
    {
        get { return (List<PROPERTYKEY>)NativeObject.State(state); }
    }

    /// <summary>
    /// Stands in for CoCreateInstance(CLSID_PortableDeviceKeyCollection).
    /// </summary>
    internal static int Create(IPortableDeviceKeyCollection** keys)
    {
        *keys = (IPortableDeviceKeyCollection*)NativeObject.Create(new List<PROPERTYKEY>());
        return 0;
    }

    internal int Add(PROPERTYKEY* key)
    {
        Keys.Add(*key);
        return 0;
    }

    internal int GetCount(uint* count)
    {
        *count = (uint)Keys.Count;
        return 0;
    }

    internal int GetAt(uint index, PROPERTYKEY* key)
    {
        *key = Keys[(int)index];
        return 0;
    }

    internal uint Release()
    {
        fixed (IPortableDeviceKeyCollection* self = &this)
        {
            return NativeObject.Release(self);
        }
    }
}

/// <summary>
/// Stands in for an implementation of IPortableDeviceEventCallback: a native object that hands
/// each event to a managed handler, which is given the event's ID (WPD_EVENT_PARAMETER_EVENT_ID).
/// </summary>
internal unsafe struct IPortableDeviceEventCallback
{
    private IntPtr state;

    internal static IPortableDeviceEventCallback* Create(Action<Guid> onEvent)
    {
        return (IPortableDeviceEventCallback*)NativeObject.Create(onEvent);
    }

    internal int OnEvent(Guid eventID)
    {
        ((Action<Guid>)NativeObject.State(state))(eventID);
        return 0;
    }

    internal uint Release()
    {
        fixed (IPortableDeviceEventCallback* self = &this)
        {
            return NativeObject.Release(self);
        }
    }
}
