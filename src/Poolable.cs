/*
 * Contract for reusable objects: kill, reinitialise and report whether active.
 */
namespace RainbowDriver
{
    interface Poolable
    {
        void Kill();
        void Initialize();
        bool IsActive();
    }
}
