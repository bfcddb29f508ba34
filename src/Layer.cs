/*
 * Selects the Render pass; Render draws Background, World and Screen, never None.
 */
namespace RainbowDriver
{
    public enum Layer
    {
        Screen,
        World,
        None,

        Background,
    }
}
