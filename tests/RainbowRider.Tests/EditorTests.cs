/*
 * Drives the real game with the level editor switched on and checks its keys: Space pausing,
 * numpad keys reshaping the road point under the car, page, tab and digit keys moving the car,
 * Home switching off the car's colliders, and items being selected, moved, deleted, copied and
 * saved. Each test boots through Play, enables the editor, loads mytrack1 and presses keys a frame
 * at a time. The game and its static state outlive each test, so Dispose switches the editor off
 * and clears the pause afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RainbowDriver.Tests
{
    /// <summary>
    /// The editor goes on through LevelEditor.Enable, as the argument editor has it in a run; each
    /// test puts it off again afterwards, as in a run without that argument.
    /// </summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// Private static switch of the editor, reached by reflection so that Dispose can turn it
        /// off again.
        /// </summary>
        static readonly FieldInfo enabled = typeof(LevelEditor).GetField("enabled", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// xUnit makes a new instance for each test and calls Dispose after it, so no test starts
        /// with the editor on or the game paused by the test before.
        /// </summary>
        public void Dispose()
        {
            enabled.SetValue(null, false);
            Engine.pause = false;
        }

        /// <summary>
        /// Enables the editor before loading the stage, then runs one frame so the stage is under
        /// way before the first key press.
        /// </summary>
        static void EditStage()
        {
            Play.Boot();
            LevelEditor.Enable();
            Engine.PlayLevel("mytrack1");
            Play.Frames();
        }

        static string Label()
        {
            // Exactly one text may start with "playing" or "paused", else Single throws; the tests
            // expect forms such as "playing:1", with a count such as "(2)" at the end while items
            // are selected.
            return Play.All<TextRenderer>().Single(t => t.text.StartsWith("playing") || t.text.StartsWith("paused")).text;
        }

        static List<TextRenderer> Markers()
        {
            return (List<TextRenderer>)typeof(LevelEditor).GetField("markers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        static float Z()
        {
            return Engine.Player.Position.world.Z;
        }

        [Fact]
        public void SpacePausesOnlyInTheEditorAndTheLabelTells()
        {
            Play.Boot();
            Engine.PlayLevel("mytrack1");
            // Without the editor, Space leaves the game running; the editor is off here because
            // Dispose cleared it after the last test.
            Play.Press(Keys.Space);
            Assert.False(Engine.pause);

            EditStage();
            Play.Frames(60);
            Assert.Equal("playing:1", Label());
            Play.Press(Keys.Space);
            Assert.True(Engine.pause);
            // While paused, the car's depth must not change over 30 frames; after a second Space,
            // 30 frames must carry it more than 30 units on.
            float z = Z();
            Play.Frames(30);
            Assert.Equal(z, Z());
            Assert.Equal("paused:1", Label());
            Play.Press(Keys.Space);
            Assert.False(Engine.pause);
            Play.Frames(30);
            Assert.True(Z() > z + 30);
        }

        [Fact]
        public void NumPadKeysShapeTheTrackPointUnderTheCar()
        {
            EditStage();
            Play.DriveTo(120);
            List<Vector3> points = Engine.Track.GetTrackPoints();
            // points is the track's own list, so each press shows in points[2] without fetching
            // the list again; at depth 120 points[2] is the point under the car.
            Vector3 before = points[2];
            var keys = new[] { (Keys.NumPad8, Vector3.Up), (Keys.NumPad5, Vector3.Down), (Keys.NumPad4, Vector3.Left),
                (Keys.NumPad6, Vector3.Right), (Keys.NumPad1, Vector3.Forward), (Keys.NumPad3, Vector3.Backward) };
            foreach (var (key, change) in keys)
            {
                Vector3 point = points[2];
                Play.Press(key);
                Assert.Equal(point + change, points[2]);
            }
            // The six moves cancel in pairs (up and down, left and right, forward and backward),
            // so the point ends where it began.
            Assert.Equal(before, points[2]);
        }

        [Fact]
        public void PageKeysAndCheckpointKeysMoveTheCar()
        {
            EditStage();
            Play.Press(Keys.PageUp);
            Assert.True(Engine.pause);
            float z = Z();
            Play.Press(Keys.PageDown);
            // Worked from z: PageDown steps back 15; Tab then lands 50 further on at z + 35;
            // OemTilde lands 500 further at z + 535.
            Assert.Equal(z - 15, Z());
            Play.Press(Keys.Tab);
            Assert.Equal(z + 35, Z());
            Play.Press(Keys.OemTilde);
            Assert.Equal(z + 535, Z());

            // Space resumes, so the car drives on for 60 frames; D0 then brings it back to within
            // 1.25 above z + 535, while D3 and D7 set fixed depths whatever the car's position.
            Play.Press(Keys.Space);
            Play.Frames(60);
            Play.Press(Keys.D0);
            Assert.InRange(Z(), z + 535, z + 536.25f);
            Play.Press(Keys.D3);
            Assert.Equal(812.5f, Z());
            Play.Press(Keys.D7);
            Assert.Equal(1762.5f, Z());
        }

        [Fact]
        public void HomeSwitchesOffTheCarsColliders()
        {
            EditStage();
            Play.Press(Keys.Home);
            Assert.False(Play.All<Collider>().Single(c => c.entity.tag == Tag.PlayerCar).active);
            Assert.False(Play.All<Collider2D>().Single(c => c.entity.tag == Tag.PlayerSymbol).active);
        }

        static List<(int, float, float, float)> Sorted(IEnumerable<Item> items)
        {
            // Tuples order by id, then x, y and z, so two lists with the same items compare equal
            // whatever their order in the file.
            return items.Select(i => (i.id, i.x, i.y, i.z)).OrderBy(i => i).ToList();
        }

        [Fact]
        public void SelectedItemsAreMovedDeletedCopiedAndSaved()
        {
            // Boot comes first because it makes the repository root the working directory; the
            // stage is then copied to a temporary directory made current, so the save writes to
            // the copy, and finally restores the root for the other tests.
            Play.Boot();
            string root = Directory.GetCurrentDirectory();
            string dir = Directory.CreateTempSubdirectory("rainbowrider").FullName;
            File.Copy("mytrack1.trk", Path.Combine(dir, "mytrack1.trk"));
            Directory.SetCurrentDirectory(dir);
            try
            {
                List<Item> items = Play.Records("mytrack1");
                EditStage();
                for (int i = 0; i < 3; i++)
                    Play.Press(Keys.Tab);
                float z = Z();
                // The two nearest non-road items ahead of the car after three Tabs; the two Add
                // presses select them.
                List<Item> ahead = items.Where(i => i.id != 0 && i.z > z).OrderBy(i => i.z).Take(2).ToList();

                Play.Press(Keys.Add);
                Play.Press(Keys.Add);
                Assert.EndsWith("(2)", Label());
                Play.Press(Keys.NumPad8);
                Play.Press(Keys.NumPad8);
                Play.Press(Keys.NumPad6);
                Play.Press(Keys.Subtract);
                Assert.DoesNotContain("(", Label());
                Play.Press(Keys.Add);
                Play.Press(Keys.LeftControl, Keys.X);
                Play.Press(Keys.Add);
                Assert.Equal(":" + ahead[1].id, Markers()[0].text);
                Play.Press(Keys.LeftControl, Keys.D);
                Play.Press(Keys.NumPad8);
                Play.Press(Keys.LeftControl, Keys.B);

                // Expected file: ahead[0] is gone after Ctrl+X, so its moves don't count; the two
                // NumPad8 presses and one NumPad6 press show on ahead[1] as +1 in z and +0.5 in x;
                // Ctrl+D adds a copy of it at the car's depth.
                items.Remove(ahead[0]);
                ahead[1].z += 1;
                ahead[1].x += 0.5f;
                items.Add(new Item(ahead[1].id, z, ahead[1].x, ahead[1].y));
                int under = Engine.Track.GetSegment(z);
                // The road records are taken as one run in file order, so the segment index under
                // the car is an offset from the first id-0 record; the last NumPad8 raised that
                // point by 1.
                items[items.FindIndex(i => i.id == 0) + under].y += 1;
                List<Item> saved = Play.Records("mytrack1");
                // Other items compare as sorted lists; road records compare by height only, in
                // file order.
                Assert.Equal(Sorted(items.Where(i => i.id != 0)), Sorted(saved.Where(i => i.id != 0)));
                Assert.Equal(items.Where(i => i.id == 0).Select(i => i.y), saved.Where(i => i.id == 0).Select(i => i.y));

                // Loading the saved file again must rebuild the track from exactly the saved road
                // records.
                Engine.PlayLevel("mytrack1");
                Assert.Equal(saved.Where(i => i.id == 0).Select(i => new Vector3(i.x, i.y, i.z)), Engine.Track.GetTrackPoints());
            }
            finally
            {
                Directory.SetCurrentDirectory(root);
            }
        }
    }
}
