/*
 * Descriptions of a device, its DTM, its instance and the frame's user, handed from the frame
 * application through the UI layer to the DTM server.
 */
namespace PELDERIX
{
    public class FADevicePathInfo
    {
    }

    public class FADeviceTypeInfo
    {
    }

    public class FAInstanceDataInfo
    {
    }

    public class FAClientAppInfo
    {
    }

    public class AdditionalInfo
    {
    }

    /// <summary>
    /// FDT versions a DTM can be written for.
    /// </summary>
    public enum FAFdtVersion
    {
        Fdt11x,
        Fdt12x
    }

    public class FADtmInfo
    {
        public FAFdtVersion FdtVersion { get; set; }
    }

    public class FAInstanceConfig
    {
        public FAUserInfo UserInfo { get; set; }
    }

    public class FAUserInfo
    {
        public string Name { get; set; }

        public string Role { get; set; }
    }
}
