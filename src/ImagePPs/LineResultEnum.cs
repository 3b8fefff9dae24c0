/*
 * Defines five line result kinds, with I_ERROR as zero.
 */
namespace Alsaren.ImagePPs
{
    public enum LineResultEnum
    {
        I_ERROR = 0,
        I_SECTION = 1,
        I_PARAMETER = 2,
        I_EMPTY = 3,
        I_FILTERBLOCK = 4
    }
}
