/*
 * Named pickup kinds; this file defines no behaviour for them.
 */
namespace RainbowDriver
{
    internal enum PickupType
    {
        Health,
        Ammo,
        Star,
        Apple,
        Banana,
        Watermelon,
    }
}
