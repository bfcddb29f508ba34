/*
 * Loads a level from a binary track file, then streams its contents into the world as the camera
 * approaches them. Load fills the track with points, reads the start and finish distances, and
 * sets up the roadside spawners. It sorts the remaining records so the nearest sits at the end of
 * a list; Update removes records from that end once they enter the draw distance and turns them
 * into text, pickups, scenery or enemies. Each spawned kind has its own Pool, and each Issue
 * method reuses a pooled component or builds a new entity. Update also runs the race state (start,
 * finish, timer, end text, slowdown), and Load must run before the first Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace RainbowDriver
{
    /// <summary>
    /// Holds the pools and race state for one loaded level; Update and Spawner call IssueScenery
    /// through Engine.Level, so Engine.Level must refer to the running instance.
    /// </summary>
    class Level
    {
        /// <summary>
        /// Set to the path given to Load, without the .trk extension that Load appends.
        /// </summary>
        public string name;

        /// <summary>
        /// One pool per spawned kind; when Get yields null, the matching Issue method builds a new
        /// entity and adds its component to the pool.
        /// </summary>
        Pool bulletPool;
        Pool sceneryPool;
        Pool smoke2DPool;
        Pool debrisPool;
        Pool sparkPool;
        Pool particlePool;
        Pool pickupPool;
        Pool civilianPool;
        Pool enemyPool;
        Pool shadowPool;

        /// <summary>
        /// Screen-space messages created on each Load, starting hidden; Update toggles them every
        /// frame.
        /// </summary>
        TextRenderer youDied;
        TextRenderer youWin;

        /// <summary>
        /// started flips once the player passes startDistance; finished flips once a living player
        /// then reaches endDistance; timer counts seconds only between the two.
        /// </summary>
        bool started;
        bool finished;
        float timer;
        /// <summary>
        /// Filled from the id 1 and id 2 records in Load, already multiplied by Engine.TrackScaler.
        /// </summary>
        float startDistance;
        float endDistance;

        /// <summary>
        /// Records from the track file, sorted by descending z so the next one the camera reaches
        /// is always last and can be removed from the end.
        /// </summary>
        List<Item> items;
        /// <summary>
        /// Ten spawners are allocated; Load configures the first six, and the other four stay
        /// inactive from their constructor.
        /// </summary>
        List<Spawner> spawners;

        public Level()
        {
            bulletPool = new Pool();
            sceneryPool = new Pool();
            smoke2DPool = new Pool();
            debrisPool = new Pool();
            sparkPool = new Pool();
            particlePool = new Pool();
            pickupPool = new Pool();
            enemyPool = new Pool();
            civilianPool = new Pool();
            shadowPool = new Pool();
            // The player is created before any Load so that Update can always use Engine.Player.
            Engine.Player = new Player();

            spawners = new List<Spawner>();
            for (int i = 0; i < 10; i++) // poor men version for static array sizes in c#
                spawners.Add(new Spawner());
        }
        /// <summary>
        /// Rebuilds the level from filename + ".trk" and throws FileNotFoundException if that file
        /// does not exist. Each record is 16 bytes: an int id followed by x, y and z floats.
        /// </summary>
        public void Load(string filename)
        {
            name = filename;
            Engine.Track.Clear();
            started = false;
            finished = false;
            // Race state is reset so a reload starts the clock again.
            timer = 0;
            // forest sides big trees
            spawners[0].filename = "treenew";
            // Spawners 0 and 1 are the same setup with side 1 and -1, so the road gets matching
            // rows of two big trees every 5 units of z on both edges.
            spawners[0].active = true;
            spawners[0].start = 0;
            spawners[0].end = 10000;
            spawners[0].width = 200;
            spawners[0].count = 2;
            spawners[0].side = 1;
            spawners[0].margin = 5;
            spawners[0].separation = 5;

            spawners[1].filename = "treenew";
            spawners[1].active = true;
            spawners[1].start = 0;
            spawners[1].end = 10000;
            spawners[1].width = 200;
            spawners[1].count = 2;
            spawners[1].side = -1;
            spawners[1].margin = 5;
            spawners[1].separation = 5;

            // forest sides small trees
            spawners[2].filename = "treenew";
            // Small-tree spawners leave margin at the constructor default of 1 and pass width 0,
            // placing one tree every 50 units on each side.
            spawners[2].active = true;
            spawners[2].start = 0;
            spawners[2].end = 10000;
            spawners[2].width = 0;
            spawners[2].count = 1;
            spawners[2].side = 1;
            spawners[2].separation = 50;

            spawners[3].filename = "treenew";
            spawners[3].active = true;
            spawners[3].start = 0;
            spawners[3].end = 10000;
            spawners[3].width = 0;
            spawners[3].count = 1;
            spawners[3].side = -1;
            spawners[3].separation = 50;

            // bushes
            spawners[4].filename = "bush";
            // Bushes are the densest strip: ten per row, every 5 units, spread with a width of
            // 160.
            spawners[4].active = true;
            spawners[4].start = 0;
            spawners[4].end = 10000;
            spawners[4].width = 160;
            spawners[4].count = 10;
            spawners[4].side = 1;
            spawners[4].margin = 5;
            spawners[4].separation = 5;

            spawners[5].filename = "bush";
            spawners[5].active = true;
            spawners[5].start = 0;
            spawners[5].end = 10000;
            spawners[5].width = 160;
            spawners[5].count = 10;
            spawners[5].side = -1;
            spawners[5].margin = 5;
            spawners[5].separation = 5;

            // The death message also tells the player which key restarts; both texts sit at screen
            // center, and the win text is drawn at double scale.
            youDied = Entity.NewWithTextRenderer("YOU DIED!\n\nR to RESTART", Layer.Screen).GetComponent<TextRenderer>() as TextRenderer;
            youDied.color = Color.White;
            youDied.transform.position.screen = new Vector2(Engine.WidthBy2, Engine.HeightBy2);
            youDied.transform.localScale = 1;
            youDied.active = false;
            youWin = Entity.NewWithTextRenderer("YOU WIN!", Layer.Screen).GetComponent<TextRenderer>() as TextRenderer;
            youWin.color = Color.White;
            youWin.transform.position.screen = new Vector2(Engine.WidthBy2, Engine.HeightBy2);
            youWin.transform.localScale = 2;
            youWin.active = false;
            items = new List<Item>();
            // Started with the argument editor, every load turns the level editor on.
            if (LevelEditor.Enabled() || Environment.GetCommandLineArgs().Contains("editor"))
                LevelEditor.Enable();
            // LevelEditor gets the feed start here, every non-track record through Add while
            // reading, and SortItems once reading ends.
            LevelEditor.StartFeed();
            if (File.Exists(filename + ".trk"))
            {
                // FileShare.ReadWrite lets the read succeed even while another handle has the file
                // open for writing.
                using (BinaryReader reader = new BinaryReader(File.Open(filename + ".trk", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    int progress = 0;
                    // The loop counts bytes itself, four per field; if the length is not a
                    // multiple of 16, the last ReadInt32 or ReadSingle throws
                    // EndOfStreamException.
                    int listsize = (int)reader.BaseStream.Length;
                    while (progress < listsize)
                    {
                        Item item = new Item();
                        item.id = reader.ReadInt32();
                        progress += 4;
                        item.x = reader.ReadSingle();
                        progress += 4;
                        item.y = reader.ReadSingle();
                        progress += 4;
                        item.z = reader.ReadSingle(); // position AND stretch
                        progress += 4;
                        items.Add(item);
                        if (item.id != 0) // not a track point
                        {
                            // Only non-track records get z scaled; track points reach AddPoint
                            // with their raw z. Start, finish and spawn records keep the scaled
                            // value, so with a scaler of 2 a finish record at z 500 sets
                            // endDistance to 1000.
                            item.z *= Engine.TrackScaler; // Z stretch
                            LevelEditor.Add(item);
                        }
                        // Track points and start/finish records also stay in items, so Update pops
                        // them again later; id 0 falls to the default case there.
                        switch (item.id)
                        {
                            case 0: // track point
                                Engine.Track.AddPoint(new Vector3(item.x, item.y, item.z));
                                break;
                            case 1: // start 
                                startDistance = item.z;
                                break;
                            case 2: // finish 
                                endDistance = item.z;
                                break;
                        }
                    }
                }
            }
            else
            {
                // A missing file aborts the load after the spawners and texts have already been
                // set up.
                throw new FileNotFoundException();
            }
            // Descending order leaves the smallest z last, which is where Update takes records
            // from.
            items = items.OrderByDescending(x => x.z).ToList();
            LevelEditor.SortItems();
            System.Diagnostics.Debug.WriteLine("Level Loaded. Entry count - " + items.Count);
        }

        /// <summary>
        /// Advances one frame. The start test is strict (Z greater than startDistance), while the
        /// finish test is inclusive and requires a living player, so a dead player crossing
        /// endDistance never finishes.
        /// </summary>
        public void Update(float dt)
        {
            LevelEditor.Update(dt);
            Engine.Player.Update(dt);
            if (!started && Engine.Player.Position.world.Z > startDistance)
            {
                started = true;
                System.Diagnostics.Debug.WriteLine("started!");
            }
            if (started && !finished && !Engine.Player.IsDead() && Engine.Player.Position.world.Z >= endDistance)
            {
                finished = true;
                System.Diagnostics.Debug.WriteLine("finished in " + timer);
            }
            // The timer runs only between start and finish, and its value is logged when finished
            // flips.
            if (started && !finished)
                timer += dt;
            // One ambient particle per frame: XNA's Vector3.Backward is +Z, the direction the
            // player advances, so the particle appears 40% of the draw distance ahead of the
            // camera with random X and Y jitter.
            IssueParticle(Engine.Camera.Position + Vector3.Backward * Engine.Camera.DrawDistance * 0.4f + new Vector3(-20 + Rand.Float() * 40, Rand.Float() * 20 - 10, 0));
            // Once the race is finished, the death message stays hidden even if the player dies
            // afterwards.
            youDied.active = !finished && Engine.Player.IsDead();
            youWin.active = finished && started;
            // Death or finish slows the whole game to a third of normal speed.
            Engine.timeModifier = (Engine.Player.IsDead() || finished) ? 0.33f : 1;
            // Every spawner is updated each frame; inactive ones return at once.
            foreach (var item in spawners)
                item.Update();

            // Each record is issued once, nearest first, as soon as its z comes within
            // DrawDistance of the camera; several may be issued in the same frame.
            while (items.Count > 0 && items.Last().z < Engine.Camera.Position.Z + Engine.Camera.DrawDistance)
            {
                Item item = items.Last();
                items.RemoveAt(items.Count - 1);
                switch (item.id)
                {
                    case 1: // start textr
                        {
                            TextRenderer text = Entity.NewWithTextRenderer("START", Layer.World).GetComponent<TextRenderer>() as TextRenderer;
                            text.color = Color.White;
                            // START and FINISH labels are world-space text 30 units above the
                            // track center at their z, with X then set to 0.
                            text.transform.position.world = Engine.Track.Center(item.z, 0) + Vector3.Up * 30;
                            text.transform.position.world.X = 0;
                            text.transform.localScale = 30;
                            text.dropShadow = false;
                        }
                        break;
                    case 2: // finish text
                        {
                            TextRenderer text = Entity.NewWithTextRenderer("FINISH", Layer.World).GetComponent<TextRenderer>() as TextRenderer;
                            text.color = Color.White;
                            text.transform.position.world = Engine.Track.Center(item.z, 0) + Vector3.Up * 30;
                            text.transform.position.world.X = 0;
                            text.transform.localScale = 30;
                            text.dropShadow = false;
                        }
                        break;
                    case 100:
                        // Ammo and health records each become a row of five pickups spaced 5 *
                        // Engine.TrackScaler apart; with a scaler of 1 that gives z, z+5, z+10,
                        // z+15 and z+20.
                        for (int x = 0; x < 5; x++)
                            IssuePickup(PickupType.Ammo, item.z + x * 5 * Engine.TrackScaler, item.x, item.y);
                        break;
                    case 200:
                        for (int x = 0; x < 5; x++)
                            IssuePickup(PickupType.Health, item.z + x * 5 * Engine.TrackScaler, item.x, item.y);
                        break;
                    case 300:
                        // Id 300 is accepted but spawns nothing.
                        break;
                    case 301:
                        IssuePickup(PickupType.Banana, item.z, item.x, item.y);
                        break;
                    case 302:
                        IssuePickup(PickupType.Watermelon, item.z, item.x, item.y);
                        break;
                    case 400:
                        IssuePickup(PickupType.Star, item.z, item.x, item.y);
                        break;
                    case 14: // bush/forest
                        {
                            // Ids 14 to 16 place a single scenery sprite at Engine.Track.Center
                            // for the record's z and x; clouds also get a random scale and a
                            // random lift of at least 20 before GroundDisplace.
                            Scenery scenery = Engine.Level.IssueScenery(Engine.Game.Content.Load<Texture2D>("bush"), Engine.Track.Center(item.z, item.x));
                            scenery.transform.localScale = 50;
                            scenery.transform.GroundDisplace();
                        }
                        break;
                    case 15: // tree/forest
                        {
                            Scenery scenery = Engine.Level.IssueScenery(Engine.Game.Content.Load<Texture2D>("treenew"), Engine.Track.Center(item.z, item.x));
                            scenery.transform.localScale = 10;
                            scenery.transform.GroundDisplace();
                        }
                        break;
                    case 16:
                        {
                            Scenery scenery = Engine.Level.IssueScenery(Engine.Game.Content.Load<Texture2D>("cloud"), Engine.Track.Center(item.z, item.x));
                            scenery.transform.localScale = 20 + Rand.Float() * 50;
                            scenery.transform.position.world += Vector3.Up * 20 + Vector3.Up * Rand.Float() * 15;
                            scenery.transform.GroundDisplace();
                        }
                        break;
                    case 1100:
                        {
                            // Id 1100 is a background cloud in screen space, with x and y read as
                            // fractions of the screen size; for example, x 0.25 on a 1280-wide
                            // screen lands at 320. Its 2D collider is switched off.
                            Entity e = Entity.NewWithRendererCollider2D(Engine.Game.Content.Load<Texture2D>("cloud"), Layer.Background);
                            e.transform.localScale = 0.5f + Rand.Float() * 0.25f;
                            e.transform.position.scale = 1;
                            e.transform.position.screen = new Vector2(Engine.Width * item.x, Engine.Height * item.y);
                            e.transform.rotation = 0;
                            e.collider2D.active = false;
                        }
                        break;
                    case 1200: // enemy
                        {
                            // IssueEnemy only positions and ground-displaces the enemy, so each
                            // enemy record then lifts it 15 units, moves it to the world layer and
                            // sets its hp, fireRate, aim mode and xSpeed.
                            Enemy enemy = IssueEnemy(item.z, item.x);
                            enemy.transform.position.world += Vector3.Up * 15;
                            enemy.transform.ChangeLayer(Layer.World);
                            enemy.fireRate = 1;
                            enemy.hp = 2;
                            enemy.shootStraight = false;
                            enemy.xSpeed = 0;
                        }
                        break;
                    case 1201: // enemy
                        {
                            Enemy enemy = IssueEnemy(item.z, item.x);
                            enemy.transform.position.world += Vector3.Up * 15;
                            enemy.transform.ChangeLayer(Layer.World);
                            enemy.fireRate = 0.5f;
                            enemy.hp = 2;
                            enemy.shootStraight = false;
                            enemy.xSpeed = 0;
                            // 1201 differs from 1200 only in its fireRate of 0.5 and this green
                            // tint.
                            enemy.transform.color = new Color(0, 255, 0, 255);
                        }
                        break;
                    case 1400: // apple
                        {
                            IssuePickup(PickupType.Apple, item.z, item.x, item.y);
                        }
                        break;
                    // Any other id, including track points, is dropped.
                    default:
                        break;
                }
            }
        }

        public void Render()
        {
        }

        /// <summary>
        /// Every Issue method follows one pattern: take a free component from its pool, or build an
        /// entity with the right texture and layer, attach the component and register it; then set
        /// the per-use state. Debris gets its position, its velocity and Rand.Float() * 2 + 0.5 as
        /// the third Reset argument.
        /// </summary>
        public Debris IssueDebris(Vector3 position, Vector3 velocity)
        {

            Debris d = debrisPool.Get() as Debris;
            if (d == null)
            {
                Entity e = Entity.NewWithRenderer(Engine.Game.Content.Load<Texture2D>("debris"), Layer.World);
                d = new Debris();
                e.AddComponent(d);
                debrisPool.Add(d);
            }
            d.transform.position.world = position;
            d.Reset(position, velocity, Rand.Float() * 2 + 0.5f);
            return d;
        }

        public Particle IssueParticle(Vector3 position)
        {
            // No Reset is called here, so a reused particle only has its position and scale
            // changed.
            Particle d = particlePool.Get() as Particle;
            if (d == null)
            {
                Entity e = Entity.NewWithRenderer(Engine.Game.Content.Load<Texture2D>("spark"), Layer.World);
                d = new Particle();
                e.AddComponent(d);
                particlePool.Add(d);
            }
            d.transform.position.world = position;
            d.scale = 5 + Rand.Float();
            return d;
        }

        public Spark IssueSpark(Vector2 position, Vector2 dir)
        {
            Spark d = sparkPool.Get() as Spark;
            if (d == null)
            {
                // Sparks and smoke live on the screen layer and take 2D positions, unlike debris
                // and particles, which are placed in the world.
                Entity e = Entity.NewWithRenderer(Engine.Game.Content.Load<Texture2D>("spark"), Layer.Screen);
                d = new Spark();
                e.AddComponent(d);
                sparkPool.Add(d);
            }
            d.Reset(position, dir, 0.5f + 0.5f * Rand.Float());
            return d;
        }

        /// <summary>
        /// Places a shadow under component c: it keeps c's X and Z but takes Y from the track
        /// center at c's Z, so it lies on the road even when c is lifted. Z is nudged by 0.1, and
        /// parent records c.
        /// </summary>
        public Shadow IssueShadow(Component c, float scale = 10)
        {
            Shadow shadow = shadowPool.Get() as Shadow;
            if (shadow == null)
            {
                Entity e = Entity.NewWithRenderer(Engine.Game.Content.Load<Texture2D>("shadow"), Layer.World);
                shadow = new Shadow();
                e.AddComponent(shadow);
                shadowPool.Add(shadow);
            }
            shadow.parent = c;
            shadow.transform.localScale = scale;
            shadow.transform.position.world = c.transform.position.world;
            shadow.transform.position.world.Y = Engine.Track.Center(c.transform.position.world.Z, 0).Y;
            shadow.transform.position.world.Z += 0.1f;
            return shadow;
        }

        public Smoke2D IssueSmoke2D(Vector2 position, float scale, float life)
        {
            Smoke2D d = smoke2DPool.Get() as Smoke2D;
            if (d == null)
            {
                Entity e = Entity.NewWithRenderer(Engine.Game.Content.Load<Texture2D>("smoke"), Layer.Screen);
                d = new Smoke2D();
                e.AddComponent(d);
                smoke2DPool.Add(d);
            }
            d.transform.position.screen = position;
            d.Reset(position, scale, life);
            return d;
        }

        /// <summary>
        /// A bullet starts at localScale 0 and stores targetScale. The caller's tag replaces the
        /// creation tag on every issue, so a reused bullet carries the new shooter's tag.
        /// </summary>
        public Bullet IssueBullet(Tag tag, Vector2 position, Vector2 velocity, float targetScale = 1)
        {
            Bullet d = bulletPool.Get() as Bullet;
            if (d == null)
            {
                Entity e = Entity.NewWithRendererCollider2D(Engine.Game.Content.Load<Texture2D>("projectile"), Layer.Screen);
                d = new Bullet();
                e.AddComponent(d);
                bulletPool.Add(d);
                e.tag = Tag.Bullet;
            }
            d.entity.tag = tag;
            d.transform.position.screen = position;
            d.transform.localScale = 0;
            d.transform.position.scale = 1;
            d.velocity = velocity;
            d.targetScale = targetScale;
            return d;
        }

        /// <summary>
        /// Only a newly built car takes its position, scale, speed and X from the arguments; a car
        /// returned by the pool is handed back without changes.
        /// </summary>
        CivilianCar IssueCivilianCar(float z, float x, float speed)
        {
            CivilianCar car = civilianPool.Get() as CivilianCar;
            if (car == null)
            {
                Texture2D tex = Engine.Game.Content.Load<Texture2D>("car");
                Entity e = Entity.NewWithRendererCollider(tex, Layer.World);
                e.tag = Tag.CivilianCar;
                car = new CivilianCar();
                e.transform.position.world = new Vector3(x, 0, z);
                e.transform.localScale = 2;
                car.Speed = speed;
                car.X = x;
                e.AddComponent(car);
            }

            return car;
        }

        /// <summary>
        /// The texture is set on every issue because one pooled scenery object can serve trees,
        /// bushes and clouds. localScale 1 is set only on creation, so callers set their own scale
        /// afterward.
        /// </summary>
        public Scenery IssueScenery(Texture2D texture, Vector3 position)
        {
            Scenery scenery = sceneryPool.Get() as Scenery;
            if (scenery == null)
            {
                Entity e = Entity.NewWithRenderer(texture, Layer.World);
                scenery = new Scenery();
                e.AddComponent(scenery);
                sceneryPool.Add(scenery);
                e.transform.localScale = 1;
            }
            scenery.transform.texture2D = texture;
            scenery.transform.position.world = position;
            return scenery;
        }

        /// <summary>
        /// A pickup has a world collider from NewWithRendererCollider plus an inactive Collider2D,
        /// which Pin and Throw later switch on. It is placed at the track center for z and x,
        /// raised by y; SetType then sizes both colliders to the texture, and a shadow of scale 7
        /// is attached.
        /// </summary>
        Pickup IssuePickup(PickupType type, float z, float x, float y)
        {
            Pickup pickup = pickupPool.Get() as Pickup;
            if (pickup == null)
            {
                Entity e = Entity.NewWithRendererCollider(Engine.Game.Content.Load<Texture2D>("bullet"), Layer.World);
                e.AddComponent(new Collider2D());
                e.collider2D.active = false;
                pickup = new Pickup();
                e.tag = Tag.Throwable;
                e.AddComponent(pickup);
                pickupPool.Add(pickup);
            }
            pickup.transform.position.world = Engine.Track.Center(z, x);
            pickup.transform.position.world += Vector3.Up * y;
            pickup.SetType(type);
            pickup.transform.GroundDisplace();
            IssueShadow(pickup, 7);
            return pickup;
        }

        /// <summary>
        /// The caller sets stats and height; this only places the enemy on the track and
        /// ground-displaces it.
        /// </summary>
        Enemy IssueEnemy(float z, float x)
        {
            Enemy enemy = enemyPool.Get() as Enemy;
            if (enemy == null)
            {
                Entity e = Entity.NewWithRendererCollider2D(Engine.Game.Content.Load<Texture2D>("playerShip2_red"), Layer.World);
                e.tag = Tag.Enemy;
                enemy = new Enemy();
                e.AddComponent(enemy);
                enemyPool.Add(enemy);
            }
            enemy.transform.position.world = Engine.Track.Center(z, x);
            enemy.transform.GroundDisplace();
            return enemy;
        }
    }
}
