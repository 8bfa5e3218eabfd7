/*
 * Result codes with SUCCESS first, so SUCCESS is 0 and the errors follow in the order declared.
 */
namespace Utility
{
    public enum RDOUtilError
    {
        SUCCESS,
        ERR_PARAM,
        ERR_INVALID_PROFILE,
        ERR_NEED_PROFILE,
        ERR_INVALID_PARENT_CALENDAR,
        ERR_INVALID_ID,
        ERR_MISSING_CALENDAR,
        ERR_MISSING_ITEM,
        ERR_COLLISION_CALENDAR,
        ERR_RDO_ERROR,
    }
}
