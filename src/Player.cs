/*
 * Player builds the car from separate sprites (body, five bars, two wheels, symbol, shadow) and
 * moves them together with the camera each frame. Update advances depth at a constant rate, reads
 * the arrow keys for steering and lift, positions every part relative to the track centre, then
 * places the camera behind and above. Pickups are kept in queues: ammo is fired with Z, wrenches
 * absorb damage, and a single throwable follows the symbol and is thrown with X. Damage spends a
 * wrench or marks the player dead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class Player
    {
        Transform car;
        Transform wheelLeft;
        Transform wheelRight;
        Transform symbol;
        Transform shadow;
        /// <summary>
        /// Stacked strips drawn behind the body; each lower index is drawn larger.
        /// </summary>
        List<Transform> bars;
        Pool missilePool;
        Pickup throwable;
        /// <summary>
        /// First in, first out; at most 15, and the oldest is spent first.
        /// </summary>
        Queue<Pickup> ammoPickups;
        /// <summary>
        /// At most 3; each absorbs one Damage call.
        /// </summary>
        Queue<Pickup> wrenchPickups;

        public Point Position;
        float vel;
        /// <summary>
        /// Set when either wheel is outside the track's half-width; doubles the lateral damping on
        /// the next frame.
        /// </summary>
        bool offTrack;
        float acc = 50;
        /// <summary>
        /// Lateral world X of the car, used directly as X rather than as an offset from the track
        /// centre.
        /// </summary>
        float carXDelta = 0.0f;
        float carXVel = 0;
        float carXAcc = 0;
        bool isAlive;
        /// <summary>
        /// Countdown in seconds; a positive value means the pick window is open. Starts at -1.
        /// </summary>
        float picking = 0;

        /// <summary>
        /// Lagging copy of carY used for wheels and bars, so the body rises before them.
        /// </summary>
        float carYSlow = 0;
        /// <summary>
        /// Lift height, kept between -0.01 (grounded) and 2.
        /// </summary>
        float carY = -1f;
        /// <summary>
        /// The camera sits cameraHeight above the car and cameraDepth behind it along the track.
        /// </summary>
        float cameraHeight = 3.983333f;
        float cameraDepth = 6.050014f;

        public bool IsPicking()
        {
            return picking > 0;
        }

        public Vector2 GetSymbolPosition()
        {
            return symbol.position.screen;
        }

        public Player()
        {
            isAlive = true;
            throwable = null;
            ammoPickups = new Queue<Pickup>();
            wrenchPickups = new Queue<Pickup>();
            missilePool = new Pool();
            float SCALER = 1.5f;
            picking = -1;
            // The body gets a collider sized at 60% of its texture in each dimension.
            car = Entity.NewWithRenderer(RainbowRider.instance.Content.Load<Texture2D>("carOld"), Layer.World).transform;
            car.entity.tag = Tag.PlayerCar;
            car.localScale = 2.1f * SCALER;
            car.entity.AddComponent(new Collider());
            car.entity.collider.width = car.transform.texture2D.Width * 0.6f;
            car.entity.collider.height = car.transform.texture2D.Height * 0.6f;
            bars = new List<Transform>();

            for (int i = 0; i < 5; i++)
            {
                bars.Add(Entity.NewWithRenderer(RainbowRider.instance.Content.Load<Texture2D>("bar"), Layer.World).transform);
            }
            for (int i = 0; i < bars.Count; i++)
            { 
                // Scale shrinks with index: bar 0 gets 15, bar 4 gets (1 − 0.8·0.35)·15 = 10.8.
                bars[i].localScale = (1 - (((float)i / bars.Count) * 0.35f)) * SCALER * 10f;
                // Random reddish colour per bar: red from 0.5, green and blue from 0.15, each plus
                // a random part.
                bars[i].transform.color = new Color((0.5f + Rand.Float(0.5f)), (0.15f + Rand.Float(0.15f)), (0.15f + Rand.Float(0.15f)));
            }

            wheelLeft = Entity.NewWithRenderer(RainbowRider.instance.Content.Load<Texture2D>("wheel"), Layer.World).transform;
            wheelLeft.localScale = 3f * SCALER;

            wheelRight = Entity.NewWithRenderer(RainbowRider.instance.Content.Load<Texture2D>("wheel"), Layer.World).transform;
            wheelRight.localScale = 3f * SCALER;

            symbol = Entity.NewWithRenderer(RainbowRider.instance.Content.Load<Texture2D>("illuminati"), Layer.World).transform;
            symbol.entity.tag = Tag.PlayerSymbol;
            symbol.localScale = 3.5f;
            // The symbol carries the 2D collider that enemy bullets and aiming use.
            symbol.entity.AddComponent(new Collider2D());

            shadow = Entity.NewWithRenderer(RainbowRider.instance.Content.Load<Texture2D>("shadow"), Layer.World).transform;

            Position.world.Z = 0;
            vel = acc = 0;
        }

        public void Damage()
        {
            // The oldest wrench is popped to absorb the hit and the rest are restacked; with none
            // left the player dies.
            if(wrenchPickups.Count > 0)
            {
                wrenchPickups.Dequeue().Pop(0);
                SortWrenches();
            }
            else
            {
                isAlive = false;
            }
        }

        public bool IsDead()
        {
            return !isAlive;
        }

        void SortAmmo()
        {
            // Stacks icons up from the bottom-right corner; the oldest gets the highest slot. With
            // 3 items the offsets are 96, 64 and 32 units times ResolutionScale.
            int cnt = ammoPickups.Count;
            foreach (Pickup p in ammoPickups)
            {
                p.pinPosition = new Vector2(Engine.Width - 25 * Engine.ResolutionScale, Engine.Height);
                p.pinPosition += -Vector2.UnitY * cnt * 32 * Engine.ResolutionScale;
                cnt--;
            }
        }

        void SortWrenches()
        {
            // Same stacking at the left edge in unscaled units: with 3 wrenches they sit at Height
            // − 105, −80 and −55.
            int cnt = wrenchPickups.Count;
            foreach (Pickup p in wrenchPickups)
            {
                p.pinPosition = new Vector2(25, Engine.Height - 30);
                p.pinPosition += -Vector2.UnitY * cnt * 25;
                cnt--;
            }
        }

        public bool PinAmmo(Pickup ammo)
        {
            // A full stack refuses the pickup and returns false, leaving it to the caller.
            if (ammoPickups.Count >= 15)
                return false;

            ammoPickups.Enqueue(ammo);
            
            SortAmmo();

            return true;
        }
        public bool PinWrench(Pickup wrench)
        {
            if (wrenchPickups.Count >= 3)
                return false;

            wrenchPickups.Enqueue(wrench);

            SortWrenches();

            return true;
        }

        public bool PinThrowable(Pickup throwpick)
        {
            // Only one throwable can be held at a time.
            if (throwable != null)
                return false;

            throwable = throwpick;
            return true;
        }

        public void Update(float dt)
        {
            picking -= dt;
            vel = MathHelper.Clamp(vel, 0, 75);

            // Forward motion is constant, 75·TrackScaler per second, regardless of input.
            Position.world.Z += 75 * Engine.TrackScaler * dt;

            if (LevelEditor.Enabled())
            {
                // In the level editor, Home disables both player colliders.
                if (Engine.KeyDown(Keys.Home))
                {
                    symbol.collider2D.active = false;
                    car.collider.active = false;
                }
            }

            // Holding Up eases carY toward 2 at rate 40·dt.
            if (Engine.Key(Keys.Up))
                carY += (2 - carY) * dt * 40;
            else
            {
                if (carY > 0)
                {
                    // Releasing drops carY by 40 units per second; the frame it reaches zero
                    // counts as a landing, with a pair of sparks from each wheel and a small
                    // shake.
                    carY += -1 * dt * 40f;

                    if (carY <= 0)
                    {
                        Engine.Level.IssueSpark(wheelLeft.position.screen, -Vector2.UnitX);
                        Engine.Level.IssueSpark(wheelLeft.position.screen, -Vector2.UnitX + Vector2.UnitY * (Rand.Float() - 0.5f));
                        Engine.Level.IssueSpark(wheelRight.position.screen, Vector2.UnitX);
                        Engine.Level.IssueSpark(wheelRight.position.screen, Vector2.UnitX + Vector2.UnitY * (Rand.Float() - 0.5f));
                        Engine.ScreenShake(0.25f);
                    }
                }
                else
                    carY = -0.01f;
            }
            carY = MathHelper.Clamp(carY, -0.01f, 2f);

            // carYSlow chases carY at rate 10·dt but is capped at carY, so wheels lag on the way
            // up and follow the body straight down.
            carYSlow += (carY - carYSlow) * dt * 10;
            carYSlow = MathHelper.Clamp(carYSlow, -0.01f, carY);

            // Projects with the new depth but last frame's X and Y, which are only set further
            // down.
            Engine.Camera.Project(ref Position);

            // A held throwable is pinned to the symbol's screen position.
            if (throwable != null)
                throwable.pinPosition = symbol.position.screen;

            if (Engine.Key(Keys.Left))
            {
                carXAcc = -500 * 2.5f;
                if (carXAcc > 0)
                    carXAcc = 0;
            }
            else if (Engine.Key(Keys.Right))
            {
                carXAcc = 500 * 2.5f;
                if (carXAcc < 0)
                    carXAcc = 0;
            }
            else
                carXAcc = 0;
            
            // Lateral speed is capped at ±20, then damped by 20·dt per frame, twice over when off
            // track.
            carXVel += carXAcc * dt;
            int max = 20;
            if(carXVel > max)
                carXVel = max;
            if(carXVel < -max)
                carXVel = -max;
            
            carXVel += -carXVel * dt * 20;
            if (offTrack)
                carXVel += -carXVel * dt * 20;

            // Screen tilt opposes lateral speed: at 20 the angle is −0.02.
            Engine.SetScreenRotationAngle(carXVel * -0.001f);

            carXDelta += dt * carXVel;

            Vector3 target = Engine.Track.Center(Position.world.Z, 0);
            float halfWidth = Engine.Track.Width(Position.world.Z) * 0.5f;
            offTrack = false;
            // Uses wheel positions from the previous frame, since the wheels are placed later in
            // this method.
            if (wheelLeft.position.world.X > target.X + halfWidth || wheelLeft.position.world.X < target.X - halfWidth)
                offTrack = true;
            if (wheelRight.position.world.X > target.X + halfWidth || wheelRight.position.world.X < target.X - halfWidth)
                offTrack = true;

            float h = car.GetWorldHeight() * 0.5f;
            float wh = wheelLeft.GetWorldHeight() * 0.5f;
            // Body roll combines lateral speed and the track's lateral slope; the next line adds a
            // tilt toward the steering side that grows with lift.
            car.rotation = carXVel * -0.005f + Engine.Track.Slope(Position.world.Z).X * -0.0010f;
            car.rotation += 0.03f * carYSlow * (carXVel > 0 ? 1 : -1);
            
            // Takes the track centre's height and depth but replaces X with carXDelta, so the
            // car's X does not follow the track's lateral curve.
            Vector3 basePos = target + Vector3.Right * carXDelta;
            basePos.X = carXDelta;

            car.position.world = Position.world = basePos;

            // Raises the body so it sits on top of the wheels.
            car.position.world += Vector3.Up * (wh * 1.5f + h * 0.5f);
            if (carY > 0)
                car.position.world.Y += carY;

            for (int i = 0; i < bars.Count; i++)
            {
                // Bars sit at body level on the lagging height and fan upward by i/5 of the carY −
                // carYSlow gap; each is pushed 0.1 + 0.01·i deeper.
                bars[i].position.world = basePos + Vector3.Up * (wh + (h * 0.5f) + carYSlow);
                bars[i].position.world += new Vector3(0, (carY - carYSlow) * i / bars.Count, 0.1f + (float)i * 0.01f);
            }

            wheelRight.position.world = wheelLeft.position.world = Position.world;
            
            wheelRight.position.world.Y += wh + carYSlow;
            wheelLeft.position.world.Y += wh + carYSlow;

            // Wheels sit 0.27 body widths either side of centre.
            float halfWide = car.GetWorldWidth() * 0.54f;
            wheelRight.position.world.X += halfWide * 0.5f;
            wheelLeft.position.world.X -= halfWide * 0.5f;
            wheelRight.position.world.Z += 0.01f;
            wheelLeft.position.world.Z += 0.01f;

            symbol.position.world = car.position.world + Vector3.Up * h + Vector3.Forward * 0.1f;
            shadow.position.world = Position.world - Vector3.Forward * 0.01f;
            // The shadow shrinks as the car lifts: from 6 at rest to 5 at full lift.
            shadow.localScale = 6.0f - (carY / 2.0f);

            // The camera follows the track centre cameraDepth behind the car; its Y tracks the
            // car's base height and its X is fixed at zero.
            Engine.Camera.Position = Engine.Track.Center(Position.world.Z - cameraDepth, 0) + Vector3.Up * cameraHeight;
            Engine.Camera.Position.Y = Position.world.Y + cameraHeight;
            Engine.Camera.Position.X = 0;


            // X throws a held object upward at 500, or opens a 0.15 s pick window if nothing is
            // held and none is open.
            if (Engine.KeyDown(Keys.X))
            {
                if (throwable != null)
                {
                    throwable.Throw(new Vector2(0, -500));
                    throwable = null;
                    picking = -1;
                }
                else
                {
                    if (!IsPicking())
                    {
                        picking = 0.15f;
                    }
                }
            }
            // Z spends the oldest ammo and fires a bullet from 15 units above the symbol at 1500
            // units per second, with random horizontal spread.
            if (Engine.KeyDown(Keys.Z) && ammoPickups.Count > 0)
            {
                ammoPickups.Dequeue().Pop(0f);
                SortAmmo();
                Engine.Level.IssueBullet(Tag.PlayerBullet, symbol.position.screen + Vector2.UnitY * -15, Vector2.UnitY * -1500 + new Vector2(Rand.Float(100f) - 50, 0), 1.5f);
            }
        }

        public void Render()
        {
        }
    }
}
