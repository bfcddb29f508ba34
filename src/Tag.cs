/*
 * Named category labels; this file defines only the names.
 */
namespace RainbowDriver
{
    public enum Tag
    {
        None,
        PlayerCar,
        PlayerSymbol,
        Pickup,
        Bullet,
        CivilianCar,
        Throwable,
        Enemy,
        PlayerBullet,
    }
}
