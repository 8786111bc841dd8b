/*
 * Names two string kinds, ANSI as 0 and Unicode as 1.
 */
namespace DBUtils
{
    public enum StringDBType
    {
        ANSI = 0,
        Unicode = 1,
    }
}
