/*
 * Names two driver kinds, T_720p and T_1080p.
 */
namespace welviza.driver
{
    public enum DriverType
    {
        T_720p,
        T_1080p,
    }
}
