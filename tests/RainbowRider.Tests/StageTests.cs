/*
 * Checks the stage picker, the loading of all seven stage files, the stage timer, enemies
 * appearing at the draw distance, the win at the finish, the error for a missing file, and
 * driving, steering, lifting and leaving with Escape on mytrack1.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RainbowDriver.Tests
{
    public class StageTests
    {
        [Fact]
        public void LeftAndRightPickTheStageWithinTheSeven()
        {
            Play.Boot();
            Play.Menu();
            // From stage 1, Right, Right, Left ends on stage 2; Left at stage 1 stays there, and
            // nine Rights stop at stage 7, so the choice stays within the seven stages.
            Play.Press(Keys.Right);
            Play.Press(Keys.Right);
            Play.Press(Keys.Left);
            Play.Press(Keys.Z);
            Assert.Equal("mytrack2", Engine.Level.name);

            // Each Menu call loads a fresh title, which starts the picker at stage 1 again.
            Play.Menu();
            Play.Press(Keys.Left);
            Play.Press(Keys.Z);
            Assert.Equal("mytrack1", Engine.Level.name);

            Play.Menu();
            for (int i = 0; i < 9; i++)
                Play.Press(Keys.Right);
            Play.Press(Keys.Z);
            Assert.Equal("mytrack7", Engine.Level.name);
        }

        [Fact]
        public void EveryStageLoadsItsRoadWithTheFinishOnIt()
        {
            Play.Boot();
            for (int n = 1; n <= 7; n++)
            {
                List<Item> records = Play.Records("mytrack" + n);
                Engine.PlayLevel("mytrack" + n);
                // The track's points must be the stage's id-0 records in file order, and the
                // finish record's depth must lie on a segment past the first.
                Assert.Equal(records.Where(r => r.id == 0).Select(r => new Vector3(r.x, r.y, r.z)), Engine.Track.GetTrackPoints());
                Assert.True(Engine.Track.GetSegment(records.Single(r => r.id == 2).z) > 0);
            }
        }

        [Fact]
        public void TimingRunsFromTheStartToTheWinAndItemsComeWithTheDrawRange()
        {
            Play.Boot();
            List<Item> records = Play.Records("mytrack1");
            float start = records.Single(r => r.id == 1).z, finish = records.Single(r => r.id == 2).z;
            float enemy = records.First(r => r.id == 1200).z;
            Engine.PlayLevel("mytrack1");
            Player player = Engine.Player;

            // Before the start the timer stays at 0; once the car has crossed it, the timer counts
            // up.
            player.Position.world.Z = start - 5;
            Play.Frames();
            Assert.Equal(0f, (float)Play.Field(Engine.Level, "timer"));
            Play.Frames(10);
            Assert.True((float)Play.Field(Engine.Level, "timer") > 0);

            // At exactly the draw distance before the first 1200 item no enemy is active; 10 units
            // nearer, one has appeared.
            player.Position.world.Z = enemy - Engine.Camera.DrawDistance;
            Play.Frames();
            Assert.DoesNotContain(Play.All<Enemy>(), e => e.active);
            player.Position.world.Z += 10;
            Play.Frames();
            Assert.Contains(Play.All<Enemy>(), e => e.active);

            // From two units before the finish the timer stops, the win text shows and time slows
            // to 0.33.
            player.Position.world.Z = finish - 2;
            Play.Frames(5);
            float timer = (float)Play.Field(Engine.Level, "timer");
            Play.Frames(5);
            Assert.Equal(timer, (float)Play.Field(Engine.Level, "timer"));
            Assert.True(Play.Text("YOU WIN!").active);
            Assert.Equal(0.33f, Engine.timeModifier, 3);
        }

        [Fact]
        public void AMissingStageFileThrows()
        {
            Play.Boot();
            Assert.Throws<FileNotFoundException>(() => Engine.PlayLevel("mytrack0"));
            // The failed load has cleared the track; a real stage gives the next test one.
            Engine.PlayLevel("mytrack1");
        }

        [Fact]
        public void TheCarDrivesOnSteersAndLiftsAndEscapeLeaves()
        {
            Play.Boot();
            Engine.PlayLevel("mytrack1");
            Player player = Engine.Player;
            Transform car = Play.All<Transform>().Single(t => t.entity.tag == Tag.PlayerCar);
            Play.Frames(60);
            // Sixty frames from the start put the car at a depth between 74 and 76.
            Assert.InRange(player.Position.world.Z, 74f, 76f);

            Play.Hold(Keys.Right);
            Play.Frames(20);
            Assert.True(player.Position.world.X > 1f);
            Play.Hold(Keys.Left);
            Play.Frames(40);
            Assert.True(player.Position.world.X < -1f);

            Play.Hold();
            Play.Frames();
            // Height of the car body above the player position on the ground; Up raises it more
            // than 1.5 above that, and it settles back within 10 frames of release.
            float ground = car.position.world.Y - player.Position.world.Y;
            Play.Hold(Keys.Up);
            Play.Frames(10);
            Assert.True(car.position.world.Y - player.Position.world.Y > ground + 1.5f);
            Play.Hold();
            Play.Frames(10);
            Assert.Equal(ground, car.position.world.Y - player.Position.world.Y, 3);

            // Escape in a stage leaves it; Escape again asks the game to exit, read from
            // MonoGame's private _shouldExit.
            Play.Press(Keys.Escape);
            Assert.Null(Engine.Level);
            var shouldExit = typeof(Game).GetField("_shouldExit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Play.Press(Keys.Escape);
            Assert.True((bool)shouldExit.GetValue(Engine.Game));
            // Cleared because the one game instance is shared by every later test.
            shouldExit.SetValue(Engine.Game, false);
        }
    }
}
