using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RainbowDriver.Tests
{
    /// <summary>
    /// Boots the real game once per test process, with the repository root as the working
    /// directory where the stage files lie, and drives it frame by frame as its loop does.
    /// </summary>
    static class Play
    {
        static RainbowRider game;
        static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
        static readonly FieldInfo components = typeof(Engine).GetField("components", BindingFlags.Static | BindingFlags.NonPublic);

        public static void Boot()
        {
            if (game == null)
            {
                string dir = Directory.GetCurrentDirectory();
                while (!File.Exists(Path.Combine(dir, "RainbowRider.csproj")))
                    dir = Path.GetDirectoryName(dir);
                Directory.SetCurrentDirectory(dir);
                game = new RainbowRider();
                game.RunOneFrame();
            }
            Hold();
            Engine.pause = false;
        }

        public static void Frames(int count = 1, bool render = false, float dt = 1 / 60f)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Update(dt);
                Engine.LateUpdate();
                if (render)
                    Engine.Render();
            }
        }

        /// <summary>
        /// Keeps the given keys down, and every other key up, until the next call.
        /// </summary>
        public static void Hold(params Keys[] keys)
        {
            setKeys.Invoke(null, new object[] { keys.ToList() });
        }

        /// <summary>
        /// One frame with the keys down, then one with them up, so each press is a new KeyDown.
        /// </summary>
        public static void Press(params Keys[] keys)
        {
            Hold(keys);
            Frames();
            Hold();
            Frames();
        }

        /// <summary>
        /// A fresh title, skipped with Z to the stage picker.
        /// </summary>
        public static void Menu()
        {
            Engine.PlayLevel("");
            Press(Keys.Z);
            Press(Keys.Z);
            Frames(10);
        }

        /// <summary>
        /// Loads a test stage of a flat straight road with a start at 10 and a finish at 2500, as
        /// a .trk file of its own holding the given items, and runs its first frame.
        /// </summary>
        public static void Stage(params Item[] items)
        {
            string path = Path.Combine(Path.GetTempPath(), "rainbowrider-test");
            var road = Enumerable.Range(0, 60).Select(n => new Item(0, 7.5f, 0, 0));
            using (var writer = new BinaryWriter(File.Create(path + ".trk")))
                foreach (Item i in items.Concat(new[] { new Item(1, 10, 0, 0), new Item(2, 2500, 0, 0) }).Concat(road))
                {
                    writer.Write(i.id);
                    writer.Write(i.x);
                    writer.Write(i.y);
                    writer.Write(i.z);
                }
            Engine.PlayLevel(path);
            Frames();
        }

        public static List<Item> Records(string stage)
        {
            var items = new List<Item>();
            using (var reader = new BinaryReader(File.OpenRead(stage + ".trk")))
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                    items.Add(new Item(reader.ReadInt32(), 0, reader.ReadSingle(), reader.ReadSingle()) { z = reader.ReadSingle() });
            return items;
        }

        public static void DriveTo(float z)
        {
            while (Engine.Player.Position.world.Z < z)
                Frames();
        }

        public static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static List<T> All<T>()
        {
            return ((List<Component>)components.GetValue(null)).OfType<T>().ToList();
        }

        public static TextRenderer Text(string text)
        {
            return All<TextRenderer>().Last(t => t.text == text);
        }
    }
}
