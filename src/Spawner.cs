/*
 * Item is one level record: an id and a position, with z as distance along the track. Spawner lays
 * a strip of scenery beside the track: it keeps a marker z and, as the camera's horizon moves
 * forward, places rows of copies every separation units up to it. Level configures spawners in
 * Load and updates each one every frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RainbowDriver
{
    public class Item
    {
        public int id;
        public float z;
        public float x;
        public float y;

        public Item(int id, float dist, float x, float y)
        {
            this.id = id;
            this.z = dist;
            this.x = x;
            this.y = y;
        }

        public Item()
        {
        }
    }

    public class Spawner
    {
        public bool active;
        public string filename;
        public float start;
        public float end;
        public float separation;
        public int count;
        public int width;
        public float side;
        public float margin;
        /// <summary>
        /// z of the last row placed.
        /// </summary>
        float tape;

        public Spawner()
        {
            active = false;
            tape = 0;
            margin = 1;
            side = 1;
            width = 10;
            count = 1;
        }

        /// <summary>
        /// Rows fill the gap between tape and the horizon (camera Z plus DrawDistance). If tape is
        /// more than DrawDistance behind, it jumps to the horizon and nothing is placed that frame.
        /// With separation 5, tape 990 and horizon 1000, one row goes at 995, because 1000 is not
        /// below the horizon.
        /// </summary>
        public void Update()
        {
            if (!active)
                return;
            float horizonZ = Engine.Camera.Position.Z + Engine.Camera.DrawDistance;
            if (separation > horizonZ - tape)
                return;
            if (horizonZ - tape > Engine.Camera.DrawDistance)
                tape = horizonZ;
            while (tape < horizonZ && tape + separation < horizonZ)
            {
                tape += separation;
                Create(tape);
            }


        }

        /// <summary>
        /// Creates spawn item at z.
        /// </summary>
        void Create(float z)
        {
            // Each row places count copies at the same z; side picks the road edge, and each copy
            // sits half the track width plus margin plus Rand.Float(width) out from center.
            for (int i = 0; i < count; i++)
            {
                Scenery d = Engine.Level.IssueScenery(Engine.Game.Content.Load<Texture2D>(filename), Engine.Track.Center(z, 0));
                d.transform.localScale = 7.5f;
                d.transform.GroundDisplace();
                d.transform.position.world.X += side * (Engine.Track.Width(z) * 0.5f + margin + Rand.Float(width));
            }

        }
    }
}
