/*
 * Defines the possible results of connecting to a piece of equipment.
 */
namespace GarlaDor.Equipment
{
    public static class EquipmentProtocol
    {
        public enum CONNECT_RESULT
        {
            SUCCESS,
            INCOMPAT_FW,
            NOT_FOUND,
            ALLOW_BL_UPD_FAIL
        }
    }
}
