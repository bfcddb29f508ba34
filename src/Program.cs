/*
 * Entry point: creates the game, runs its loop, and disposes it on exit.
 */
using System;

namespace RainbowDriver
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            using (RainbowRider g = new RainbowRider()) {
                g.Run();
            }
        }
    }
}
