/*
 * Checks play on test stages built from item records: ammo and wrench pickups stacking on screen
 * up to their caps, Z firing the oldest ammo, wrenches absorbing hits, X grabbing and throwing
 * fruit, enemies taking the screen and shooting at the symbol, death and restarting with R,
 * objects handed out again after they go inactive, layer changes and collider overlap. Most tests
 * build a stage of their own with Play.Stage, drive the car to set depths, and read private state
 * through Play.Field.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RainbowDriver.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// The player's private queue of collected ammo; its front is the oldest pickup.
        /// </summary>
        static Queue<Pickup> Ammo()
        {
            return (Queue<Pickup>)Play.Field(Engine.Player, "ammoPickups");
        }

        static Queue<Pickup> Wrenches()
        {
            return (Queue<Pickup>)Play.Field(Engine.Player, "wrenchPickups");
        }

        /// <summary>
        /// Matches depth by exact float equality and needs exactly one active pickup there, else
        /// Single throws.
        /// </summary>
        static Pickup PickupAt(float z)
        {
            return Play.All<Pickup>().Single(p => p.active && p.transform.position.world.Z == z);
        }

        [Fact]
        public void AmmoStacksAtTheLowerRightAndZFiresTheOldest()
        {
            Play.Boot();
            // One id-100 item at depth 30; by depth 60 it has given five ammo pickups.
            Play.Stage(new Item(100, 30, 0, 0));
            Play.DriveTo(60);
            Assert.Equal(5, Ammo().Count);
            // All five stack in one column 25 pixels from the right edge, at five distinct heights
            // below the middle of the screen, where screen y grows downward.
            Assert.All(Ammo(), p => Assert.Equal(Engine.Width - 25, p.pinPosition.X));
            Assert.Equal(5, Ammo().Select(p => p.pinPosition.Y).Where(y => y > Engine.HeightBy2).Distinct().Count());
            Pickup oldest = Ammo().Peek();

            // Z takes the front of the queue: the oldest pickup leaves it and pops, and one player
            // bullet becomes active.
            Play.Press(Keys.Z);
            Assert.Equal(4, Ammo().Count);
            Assert.DoesNotContain(oldest, Ammo());
            Assert.True((bool)Play.Field(oldest, "popped"));
            Assert.Single(Play.All<Bullet>(), b => b.active && b.entity.tag == Tag.PlayerBullet);
        }

        [Fact]
        public void WrenchesStackAtTheLowerLeftAndEachAbsorbsAHit()
        {
            Play.Boot();
            Play.Stage(new Item(200, 30, 0, 0), new Item(1400, 100, 0, 0));
            Play.DriveTo(60);
            Assert.Equal(3, Wrenches().Count);
            // Wrenches stack in a column 25 pixels from the left edge.
            Assert.All(Wrenches(), p => Assert.Equal(25, p.pinPosition.X));
            Pickup oldest = Wrenches().Peek();

            // Passing the 1400 item at depth 100 is a hit; the oldest wrench is spent on it
            // instead, and the car lives.
            Play.DriveTo(105);
            Assert.False(Engine.Player.IsDead());
            Assert.Equal(2, Wrenches().Count);
            Assert.True((bool)Play.Field(oldest, "popped"));
        }

        [Fact]
        public void XGrabsAnAppleAndThrowsItToKillAnEnemy()
        {
            Play.Boot();
            Play.Stage(new Item(1400, 60, 0, 0), new Item(1200, 120, 0, 0));
            Pickup apple = PickupAt(60);
            Enemy enemy = Play.All<Enemy>().Single(e => e.active);
            // X is pressed just before the apple at 60, so by 70 the car holds it and has not been
            // hit.
            Play.DriveTo(55);
            Play.Press(Keys.X);
            Play.DriveTo(70);
            Assert.Same(apple, Play.Field(Engine.Player, "throwable"));
            Assert.False(Engine.Player.IsDead());

            // By 110 the enemy from the 1200 item at 120 is on the screen layer; a second X throws
            // the apple, and within 90 frames the enemy is gone with hp -1.
            Play.DriveTo(110);
            Assert.Equal(Layer.Screen, enemy.transform.layer);
            Play.Press(Keys.X);
            Assert.True((bool)Play.Field(apple, "thrown"));
            Assert.Null(Play.Field(Engine.Player, "throwable"));
            Play.Frames(90);
            Assert.False(enemy.active);
            Assert.Equal(-1, enemy.hp);
        }

        [Fact]
        public void EnemiesHookShootTheSymbolAndFallToPlayerBullets()
        {
            Play.Boot();
            Play.Stage(new Item(100, 30, 0, 0), new Item(1200, 120, 0, 0));
            Enemy enemy = Play.All<Enemy>().Single(e => e.active);
            Play.DriveTo(90);
            Assert.Equal(Layer.World, enemy.transform.layer);
            // When the enemy leaves the world layer, its depth must sit 25 ahead of the camera,
            // checked to three decimals.
            while (enemy.transform.layer == Layer.World)
                Play.Frames();
            Assert.Equal(Engine.Camera.Position.Z + 25, enemy.transform.position.world.Z, 3);

            Play.Frames();
            Bullet shot = Play.All<Bullet>().Single(b => b.active && b.entity.tag == Tag.Bullet);
            Vector2 aim = Engine.Player.GetSymbolPosition() - shot.transform.position.screen;
            // A cosine above 0.99 between the bullet's velocity and the line to the symbol keeps
            // its aim within about 8 degrees.
            Assert.True(Vector2.Dot(Vector2.Normalize(aim), Vector2.Normalize(shot.velocity)) > 0.99f);
            Play.Frames(60);
            // Left alive, the enemy's shot kills the car within 60 frames; the ammo from the item
            // at 30 still fires after that.
            Assert.True(Engine.Player.IsDead());

            float y = enemy.transform.position.screen.Y;
            Play.Press(Keys.Z);
            // Waits up to 60 frames for the bullet to land: the hit costs one hp and knocks the
            // enemy more than 20 pixels up the screen; a second hit finishes it.
            for (int i = 0; i < 60 && enemy.hp == 2; i++)
                Play.Frames();
            Assert.Equal(1, enemy.hp);
            Assert.True(enemy.transform.position.screen.Y < y - 20);
            Play.Press(Keys.Z);
            Play.Frames(60);
            Assert.False(enemy.active);
        }

        [Fact]
        public void AHitWithoutAWrenchKillsAndRRestartsTheStage()
        {
            Play.Boot();
            Play.Stage(new Item(1400, 30, 0, 0));
            Level level = Engine.Level;
            Pickup apple = PickupAt(30);
            Play.DriveTo(35);
            Assert.True(Engine.Player.IsDead());
            Assert.True(Play.Text("YOU DIED!\n\nR to RESTART").active);
            Assert.Equal(0.33f, Engine.timeModifier, 3);

            // The dead car is put one unit short of the finish at 2500, and no win text may
            // appear.
            Engine.Player.Position.world.Z = 2499;
            Play.Frames(5);
            Assert.False(Play.Text("YOU WIN!").active);

            // R reloads the same stage as a new Level, makes the car alive again, restores normal
            // speed and builds a new pickup at 30.
            Play.Press(Keys.R);
            Assert.NotSame(level, Engine.Level);
            Assert.Equal(level.name, Engine.Level.name);
            Assert.False(Engine.Player.IsDead());
            Assert.Equal(1f, Engine.timeModifier);
            Assert.NotSame(apple, PickupAt(30));
        }

        [Fact]
        public void KilledPickupsBulletsAndEnemiesAreHandedOutAgain()
        {
            Play.Boot();
            // Items that repeat further along (301 at 20 and 400, 1200 at 200 and 700) let the
            // test see the same objects handed out again.
            Play.Stage(new Item(301, 20, 3, 0), new Item(100, 30, 0, 0), new Item(100, 60, 0, 0), new Item(1200, 200, 0, 0),
                new Item(301, 400, 3, 0), new Item(1200, 700, 0, 0));
            Pickup banana = PickupAt(20);
            Shadow shadow = Play.All<Shadow>().Single(s => s.parent == banana);
            Enemy enemy = Play.All<Enemy>().Single(e => e.active);
            Play.DriveTo(90);
            // Once passed, the banana is inactive and free to be used again.
            Assert.False(banana.active);

            Play.Press(Keys.Z);
            Bullet bullet = Play.All<Bullet>().Single(b => b.active);
            Play.Frames(30);
            Assert.False(bullet.active);
            // The second Z reuses the bullet that went inactive after the first shot, with a
            // target scale of 1.5.
            Play.Press(Keys.Z);
            Assert.True(bullet.active);
            Assert.Equal(1.5f, bullet.targetScale);

            while (enemy.transform.layer == Layer.World)
                Play.Frames();
            for (int i = 0; i < 2; i++)
            {
                Play.Press(Keys.Z);
                Play.Frames(30);
            }
            Assert.False(enemy.active);

            // The banana object returns for the item at 400, reset to scale 16, collider on, with
            // its own shadow active again; the killed enemy returns for the item at 700 on the
            // world layer, screen collider off.
            Play.DriveTo(300);
            Assert.Same(banana, PickupAt(400));
            Assert.Equal(16f, banana.transform.localScale);
            Assert.True(banana.collider.active);
            Assert.Same(shadow, Play.All<Shadow>().Single(s => s.parent == banana && s.active));
            Play.DriveTo(420);
            Assert.Same(enemy, Play.All<Enemy>().Single(e => e.active));
            Assert.Equal(Layer.World, enemy.transform.layer);
            Assert.False(enemy.collider2D.active);
        }

        [Fact]
        public void AmmoStopsAtFifteenAndWrenchesAtThree()
        {
            Play.Boot();
            // Four id-100 items and one id-200 item give more than the caps of 15 ammo and 3
            // wrenches.
            Play.Stage(new Item(100, 30, 0, 0), new Item(100, 60, 0, 0), new Item(100, 90, 0, 0), new Item(100, 120, 0, 0),
                new Item(200, 150, 0, 0));
            // The pickups 3 × 5 past the item at 120 and 4 × 5 past the item at 150 must be
            // refused and pop, because the queues are full by then.
            Pickup refusedAmmo = PickupAt(120 + 3 * 5);
            Pickup refusedWrench = PickupAt(150 + 4 * 5);
            Play.DriveTo(180);
            Assert.Equal(15, Ammo().Count);
            Assert.Equal(3, Wrenches().Count);
            Assert.True((bool)Play.Field(refusedAmmo, "popped"));
            Assert.True((bool)Play.Field(refusedWrench, "popped"));
        }

        [Fact]
        public void FruitIsHeldOnlyWithinTheGrabWindow()
        {
            Play.Boot();
            Play.Stage(new Item(1400, 60, 0, 0), new Item(301, 120, 0, 0), new Item(301, 200, 0, 0), new Item(301, 203, 0, 0));
            Pickup first = PickupAt(120), second = PickupAt(200), third = PickupAt(203);
            Play.DriveTo(40);
            // X at 40 opens a grab window that has closed by 65, so the apple at 60 hits the car
            // and nothing is held.
            Play.Press(Keys.X);
            Assert.True(Engine.Player.IsPicking());
            Play.DriveTo(65);
            Assert.False(Engine.Player.IsPicking());
            Assert.True(Engine.Player.IsDead());
            Assert.Null(Play.Field(Engine.Player, "throwable"));

            // The banana at 120, passed without a grab, is thrown off at 800 units a second
            // sideways.
            Play.DriveTo(125);
            Assert.True((bool)Play.Field(first, "thrown"));
            Assert.Equal(800f, System.Math.Abs(((Vector2)Play.Field(first, "velocity")).X));
            Assert.Null(Play.Field(Engine.Player, "throwable"));

            Play.DriveTo(198);
            // X at 198 falls within the window for the banana at 200, which is then held.
            Play.Press(Keys.X);
            Play.DriveTo(205);
            Assert.Same(second, Play.Field(Engine.Player, "throwable"));
            // A second banana in the same window is refused and pops away.
            Assert.False((bool)Play.Field(third, "pinned"));
            Assert.True((bool)Play.Field(third, "popped"));
        }

        [Fact]
        public void SpritesMoveBetweenTheScreenAndBackgroundLayers()
        {
            Play.Boot();
            // Builds a bare screen sprite from a content texture and moves it to the background
            // layer and back.
            Transform sprite = Entity.NewWithRenderer(Engine.Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("bullet"), Layer.Screen).transform;
            sprite.ChangeLayer(Layer.Background);
            Assert.Equal(Layer.Background, sprite.layer);
            sprite.ChangeLayer(Layer.Screen);
            Assert.Equal(Layer.Screen, sprite.layer);
        }

        [Fact]
        public void CollidersOverlapWithinTheirSizes()
        {
            Play.Boot();
            Play.Stage();
            var texture = Engine.Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("bullet");
            Entity a = Entity.NewWithRendererCollider(texture, Layer.World);
            Entity b = Entity.NewWithRendererCollider(texture, Layer.World);
            a.transform.localScale = b.transform.localScale = 30;
            a.transform.position.world = new Vector3(0, 0, 100);
            // Each box is 16 * 30 pixels, 1.6 units wide and high; depth overlaps within 1.15.
            foreach (var (offset, hit) in new[] { (new Vector3(1.5f, 1.5f, 1.1f), true), (new Vector3(1.7f, 0, 0), false),
                (new Vector3(0, -1.7f, 0), false), (new Vector3(0, 0, -1.2f), false) })
            {
                // Worked: (1.5, 1.5, 1.1) lies within 1.6 on x and y and within 1.15 in depth, so
                // it hits; 1.7 on x or y, or 1.2 in depth, passes one limit and misses.
                b.transform.position.world = a.transform.position.world + offset;
                Assert.Equal(hit, a.collider.Collide(b.collider));
            }
            b.transform.position.world = a.transform.position.world;
            // An inactive collider misses even at the same position.
            a.collider.active = false;
            Assert.False(a.collider.Collide(b.collider));

            Entity c = Entity.NewWithRendererCollider2D(texture, Layer.Screen);
            Entity d = Entity.NewWithRendererCollider2D(texture, Layer.Screen);
            c.transform.localScale = d.transform.localScale = 2;
            c.transform.position.screen = new Vector2(400, 300);
            // On screen each box is 32 pixels wide and high.
            foreach (var (offset, hit) in new[] { (new Vector2(31, -31), true), (new Vector2(33, 0), false), (new Vector2(0, 33), false) })
            {
                // Offsets of 31 stay within the 32-pixel box on both axes; 33 on either axis
                // misses.
                d.transform.position.screen = c.transform.position.screen + offset;
                Assert.Equal(hit, c.collider2D.Collide2D(d.collider2D));
            }
            d.transform.position.screen = c.transform.position.screen;
            c.collider2D.active = false;
            Assert.False(c.collider2D.Collide2D(d.collider2D));
        }
    }
}
