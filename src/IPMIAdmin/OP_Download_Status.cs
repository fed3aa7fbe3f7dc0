/*
 * Status byte of the firmware upgrade, as the BMC answers the Get Status/Percentage command.
 * TranslateStatus parses the hex byte as an sbyte, looks its name up and drops the "OP_" prefix
 * for display. The upgrade loop waits for OP_Done with 0x64 (100 %).
 */
namespace IPMIAdmin
{
    public enum OP_Download_Status : sbyte
    {
        OP_Idle = 0x00,
        OP_Downloading = 0x01,
        OP_Done = 0x02,
        OP_Failed = -1,
    }
}
