/*
 * Provides a static in-game track editor that does nothing until Enable is called. It keeps a list
 * of placed items, a working selection and checkpoint depths. Callers feed items in through
 * StartFeed and Add. Update reads keys to reshape the track around the player or nudge the
 * selected items, move the player along the track, select items in depth order, delete or
 * duplicate them, and write the level to a file. Each edit calls Scan, which pauses the engine and
 * labels the selected items in the world.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class LevelEditor
    {
        /// <summary>
        /// Guards the public entry points. Add, StartFeed, SortItems and Update return at once
        /// until Enable has run.
        /// </summary>
        static bool enabled = false;


        static TextRenderer segment;

        static List<Item> items;
        static List<Item> selection;
        /// <summary>
        /// A pool of labels reused across scans. Labels beyond the selection are hidden by scaling
        /// them to zero.
        /// </summary>
        static List<TextRenderer> markers;

        /// <summary>
        /// Depths the number keys jump to. Each Scan overwrites entry 0 with the player's depth.
        /// </summary>
        public static float[] checkpoints;

        public static void Enable()
        {
            markers = new List<TextRenderer>();

            // A status label is created on every call and placed at the top centre, 30 pixels
            // down.
            segment = Entity.NewWithTextRenderer("segment", Layer.Screen).GetComponent<TextRenderer>() as TextRenderer;
            segment.transform.position.screen = new Vector2(Engine.WidthBy2, 30);

            // A repeat call returns here after rebuilding the label, so items, selection and
            // checkpoints are kept.
            if( enabled ) return;
            items = new List<Item>();
            selection = new List<Item>();
            markers = new List<TextRenderer>();

            checkpoints = new float[10];

            Log("Enabled!");
            enabled = true;
        }
        private static void Log(string s)
        {
            Debug.WriteLine("EDITOR! " + s);
        }
        public static void Add(Item i)
        {
            if( !enabled ) return;
            // Ids from 9991 to 9998 also record a checkpoint depth. For example, id 9993 at z 120
            // sets checkpoints[3] to 120.
            if( i.id > 9990 && i.id < 9999 ) checkpoints[i.id - 9990] = i.z;
            items.Add(i);
        }
        public static void StartFeed()
        {
            if( !enabled ) return;
            CleanSelection();
            // Clears the selection and all items before a new batch of Add calls.
            items.Clear();
        }
        public static void SortItems()
        {
            if( !enabled )
                return;
            // OrderBy is a stable sort, so items with equal z keep their insertion order.
            items = items.OrderBy(x => x.z).ToList();
        }
        public static void Update(float dt)
        {
            if( !enabled ) return;

            //REGULAR
            if( selection.Count <= 0 )
            {
                // With nothing selected, the numpad edits the track at the player's depth. 8 and 5
                // call Track.Lift, 4 and 6 call Track.Drag, and 1 and 3 call Track.Expand, each
                // with a step of +1 or -1.
                if( Engine.KeyDown(Keys.NumPad8) )
                {
                    Engine.Track.Lift(Engine.Player.Position.world.Z, 1f);
                    Scan();
                }
                if( Engine.KeyDown(Keys.NumPad5) )
                {
                    Engine.Track.Lift(Engine.Player.Position.world.Z, -1f);
                    Scan();
                }
                if( Engine.KeyDown(Keys.NumPad4))
                {
                    Engine.Track.Drag(Engine.Player.Position.world.Z, -1f);
                    Scan();
                }
                if( Engine.KeyDown(Keys.NumPad6) )
                {
                    Engine.Track.Drag(Engine.Player.Position.world.Z, 1f);
                    Scan();
                }

                if( Engine.KeyDown(Keys.NumPad1) )
                {
                    Engine.Track.Expand(Engine.Player.Position.world.Z, -1f);
                    Scan();
                }
                if( Engine.KeyDown(Keys.NumPad3) )
                {
                    Engine.Track.Expand(Engine.Player.Position.world.Z, 1f);
                    Scan();
                }
            }
            else
            {
                //ITEM JIG
                if( Engine.KeyDown(Keys.NumPad8) )
                {
                    // With a selection, the numpad moves every selected item by 0.5: 8 and 5 along
                    // z, 6 and 4 along x.
                    foreach( Item i in selection )
                        i.z += 0.5f;
                    Scan();
                }
                if( Engine.KeyDown(Keys.NumPad5) )
                {
                    foreach( Item i in selection )
                        i.z -= 0.5f;
                    Scan();
                }
                if( Engine.KeyDown(Keys.NumPad6))
                {
                    foreach( Item i in selection )
                        i.x += 0.5f;
                    Scan();
                }
                if( Engine.KeyDown(Keys.NumPad4) )
                {
                    foreach( Item i in selection )
                        i.x -= 0.5f;
                    Scan();
                }
            }

            //PLAYER JIGGER
            if( Engine.KeyDown(Keys.PageUp) )
            {
                // Player depth jumps: PageUp +15, Tab +50, tilde +500, PageDown -15.
                Engine.Player.Position.world.Z += 15;
                Scan();
            }
            if( Engine.KeyDown(Keys.Tab) )
            {
                Engine.Player.Position.world.Z += 50;
                Scan();
            }
            if( Engine.KeyDown(Keys.OemTilde) )
            {
                Engine.Player.Position.world.Z += 500;
                Scan();
            }
            if( Engine.KeyDown(Keys.PageDown) )
            {
                Engine.Player.Position.world.Z -= 15;
                Scan();
            }

            //COMMON

            if( Engine.KeyDown(Keys.Add) )
            {
                // Adds the nearest item past the search depth, which is the last selected item's
                // z, or the player's z when nothing is selected. Items are sorted first so the
                // first match is the closest. The test is strict, so an item at exactly that depth
                // is skipped. With items at 10, 20 and 30 and the last selection at 20, the item
                // at 30 is added.
                Scan();
                float search = Engine.Player.Position.world.Z;
                if( selection.Count > 0 )
                {
                    search = selection.Last().z;
                }
                SortItems();
                for( int i = 0 ; i < items.Count ; ++i )
                {
                    if( items[i].z > search )
                    {
                        selection.Add(items[i]);
                        Scan();
                        break;
                    }
                }
            }
            if( Engine.KeyDown(Keys.Subtract) )
                CleanSelection();

            // While left Control is held, Scan runs every frame, keeping the engine paused. X
            // deletes, D duplicates and B writes the file.
            if( Engine.Key(Keys.LeftControl) )
            {
                Scan();
                if( Engine.KeyDown(Keys.X) )
                    Delete();
                if( Engine.KeyDown( Keys.D))
                    Duplicate();
                if( Engine.KeyDown(Keys.B))
                    Burn();
            }

            //Checkpoints
            if( Engine.KeyDown(Keys.D0) )
            {
                // Number keys 0 to 7 put the player on the track centre at that checkpoint's
                // depth.
                Engine.Player.Position.world = Engine.Track.Center(checkpoints[0], 0f);
                Scan();
            }
            if( Engine.KeyDown(Keys.D1) )
            {
                Engine.Player.Position.world = Engine.Track.Center(checkpoints[1], 0f);
                Scan();
            }
            if( Engine.KeyDown(Keys.D2) )
            {
                Engine.Player.Position.world = Engine.Track.Center(checkpoints[2], 0f);
                Scan();
            }
            if( Engine.KeyDown(Keys.D3) )
            {
                Engine.Player.Position.world = Engine.Track.Center(checkpoints[3], 0f);
                Scan();
            }
            if( Engine.KeyDown(Keys.D4) )
            {
                Engine.Player.Position.world = Engine.Track.Center(checkpoints[4], 0f);
                Scan();
            }
            if( Engine.KeyDown(Keys.D5) )
            {
                Engine.Player.Position.world = Engine.Track.Center(checkpoints[5], 0f);
                Scan();
            }
            if( Engine.KeyDown(Keys.D6) )
            {
                Engine.Player.Position.world = Engine.Track.Center(checkpoints[6], 0f);
                Scan();
            }
            if( Engine.KeyDown(Keys.D7) )
            {
                Engine.Player.Position.world = Engine.Track.Center(checkpoints[7], 0f);
                Scan();
            }

            // The status text shows the pause state, the segment at the player's depth, and the
            // selection size in parentheses, such as paused:<segment>(3).
            if( Engine.pause ) segment.text = "paused";
            else segment.text = "playing";
            segment.text += ":" + Engine.Track.GetSegment(Engine.Player.Position.world.Z);

            if( selection.Count > 0 )
                segment.text += "(" + selection.Count + ")";
        }

        public static bool Enabled()
        {
            return enabled;
        }

        /// <summary>
        /// Pauses the engine, records the player's depth as checkpoint 0, hides every label, then
        /// shows one label per selected item.
        /// </summary>
        private static void Scan()
        {
            Engine.pause = true;
            checkpoints[0] = Engine.Player.Position.world.Z;
            int p = 0;

            foreach( TextRenderer m in markers )
                m.transform.localScale = 0f;
            foreach( Item i in selection )
            {
                // Adds one label to the pool whenever the selection outnumbers the existing
                // labels.
                if( markers.Count <= p )
                {
                    // A label's text is the item id after a colon, drawn without a drop shadow.
                    var m = Entity.NewWithTextRenderer(":" + (i.id), Layer.World).GetComponent<TextRenderer>() as TextRenderer;
                    m.dropShadow = false;
                    markers.Add(m);
                }
                markers[p].text = ":" + (i.id);
                markers[p].transform.localScale = 4f;
                // The label floats 2 units above the item's spot on the track, found from its z
                // and x.
                markers[p].transform.position.world = Engine.Track.Center(i.z, i.x) + Vector3.Up * 2f;
                p++;
            }
        }
        private static void CleanSelection()
        {
            selection.Clear();
        }

        private static void Delete()
        {
            // Removes each selected item, sorts what remains and clears the selection.
            Log("Delete");
            if( !enabled ) return;
            if( selection.Count < 0 ) return;
            foreach( Item i in selection )
            {
                items.Remove(i);
            }
            SortItems();
            CleanSelection();
        }

        private static void Duplicate()
        {
            if( !enabled ) return;
            if( selection.Count < 0 ) return;
            // Finds the smallest z in the selection, so the copies keep their spacing relative to
            // it.
            float firstZ = 1000000f;
            foreach( Item i in selection ) if( i.z < firstZ )  firstZ = i.z;
            foreach( Item i in selection )
            {
                Item n = new Item();
                n.id = i.id;

                // Copies shift so the earliest selected item lands at the player's depth. A
                // selection at z 100 and 110, copied with the player at 500, lands at 500 and 510.
                n.z = i.z - firstZ + Engine.Player.Position.world.Z;
                n.x = i.x;
                n.y = i.y;
                
                items.Add(n);
            }
            // The copies are sorted into place and the selection is cleared, so nothing stays
            // selected.
            SortItems();
            CleanSelection();
        }

        private static void Burn()
        {
            if( !enabled ) return;
            Log("Burning");

            // Creates or overwrites the level name plus .trk. Each item is written as id, x, y,
            // then z divided by Engine.TrackScaler.
            using( BinaryWriter writer = new BinaryWriter(File.Open(Engine.Level.name + ".trk", FileMode.Create)) )
            {
                foreach( Item i in items )
                {
                    writer.Write(i.id);
                    writer.Write(i.x);
                    writer.Write(i.y);
                    writer.Write(i.z / Engine.TrackScaler);
                }

                List<Vector3> points = Engine.Track.GetTrackPoints();
                foreach( Vector3 v in points )
                {
                    // Track points follow in the same four-field layout, with an int 0 in the id
                    // position, then the point's X, Y and Z.
                    writer.Write(0);
                    writer.Write(v.X);
                    writer.Write(v.Y);
                    writer.Write(v.Z);
                }
            }
        }

    }
}
