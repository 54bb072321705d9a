namespace FenveLix.FlasherLib
{
    /// <summary>
    /// Only SUCCESSFUL and SKIPPED leave the requested part written. FINISHED_BUT_CONNECTION_LOST
    /// means the write completed but the reader could not be reached afterwards.
    /// </summary>
    public enum FlasherStatus 
    {
        /// <summary>
        /// Flashing successful
        /// </summary>
        SUCCESSFUL,
        /// <summary>
        /// Flashing failed
        /// </summary>
        FAILED,
        /// <summary>
        /// The flashing was completed, but reader can't ping
        /// </summary>
        FINISHED_BUT_CONNECTION_LOST,
        /// <summary>
        /// The connection was lost
        /// </summary>
        CONNECTION_LOST,
        /// <summary>
        /// Flashing aborted by GUI
        /// </summary>
        ABORTED,
        /// <summary>
        /// nothing to do because the requested firmware part is already written
        /// </summary>
        SKIPPED
    };

    /// <summary>
    /// specifies which part of the software should be updated
    /// </summary>
    public enum SoftwarePart
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,//!< None
        /// <summary>
        /// Bootloader
        /// </summary>
        Bootloader = 1,//!< Bootloader
        /// <summary>
        /// InterfaceFirmware
        /// </summary>
        InterfaceFirmware = 2,//!< InterfaceFirmware
        /// <summary>
        /// MainFirmware
        /// </summary>
        MainFirmware = 3,//!< MainFirmware

        /// <summary>
        /// MainFirmware_1
        /// </summary>
        MainFirmware_1 = 4,//!< MainFirmware_1, These main firmware images are for special hardware versions only (for example some SEC1500v2)
        /// <summary>
        /// MainFirmware_2
        /// </summary>
        MainFirmware_2 = 5,//!< MainFirmware_2
        /// <summary>
        /// MainFirmware_3
        /// </summary>
        MainFirmware_3 = 6,//!< MainFirmware_3
        /// <summary>
        /// Resource Package
        /// </summary>
        ResourcePackage = 7//!< Resource Package, Package with keylists, languages etc.
    }


    /// <summary>
    /// Interface for classes that provide firmware information.
    /// </summary>
    public interface IFirmwareComponent
    {
        /// <summary>
        /// Filename of the firmware archive, e.g. SoftwarePackage_v01.zip
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// The release notes of this package one, e.g.
        /// Fixed IH13a - erasing flash on crc errors
        /// </summary>
        string ReleaseNotes { get; set; }

    }

}
