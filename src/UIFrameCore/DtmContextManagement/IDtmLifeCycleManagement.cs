/*
 * Declares the contract for loading, reloading and unloading a device's DTM by its unique tag.
 * Each operation has a completion event that reports the tag, a success flag and status details.
 */
namespace PELDERIX.UIFrameCore.DtmContextManagement
{
    /// <summary>
    /// Shared by all three events, so one handler shape can tell which device finished and whether
    /// the operation worked.
    /// </summary>
    public delegate void DtmContextFuctionCompletedEventHandler (string uniqueDeviceTag, bool isSuccessful, PELDERIX.FAOperationStatusInfo operationStatusInfo);
    public interface IDtmLifeCycleManagement
    {        
        void LoadDtm(string uniqueDeviceTag, string deviceDisplayLabel, PELDERIX.FADevicePathInfo devicePathInfo, PELDERIX.FADeviceTypeInfo typeInfo, PELDERIX.FADtmInfo dtmInfo, PELDERIX.FAInstanceConfig instanceConfig, PELDERIX.FAInstanceDataInfo instanceDataInfo, PELDERIX.FAUserInfo userInfo);
        void ReloadDtm(string uniqueDeviceTag, PELDERIX.FAInstanceDataInfo instanceDataInfo, PELDERIX.FADtmInfo dtmInfo);
        void UnloadDtm(string uniqueDeviceTag);

        event DtmContextFuctionCompletedEventHandler DtmContextDtmLoadedEvent;
        event DtmContextFuctionCompletedEventHandler DtmContextDtmReLoadedEvent;
        event DtmContextFuctionCompletedEventHandler DtmContextDtmUnloadedEvent;
    }
}
