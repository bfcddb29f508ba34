/*
 * Groups up to eight components under one handle and tag. Construction registers the entity with
 * Engine and always adds a Transform first. AddComponent registers each component with Engine,
 * caches the Transform, Collider and Collider2D references for direct access, and sets the
 * component's owner. Collision callbacks go to every attached component in the order they were
 * added. The static factories build the common setups: text, a textured sprite, or a sprite with a
 * 3D or 2D collider sized to its texture.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class Entity
    {
        public int handle;
        public bool active { get; set; }
        Component[] components;
        int count;
        public Tag tag;

        public Transform transform;
        public Collider collider;
        public Collider2D collider2D;

        public Entity(Layer layer)
        {
            // Capacity is fixed at eight components, the Transform included.
            components = new Component[8];
            count = 0;
            handle = Engine.AddEntity(this);
            AddComponent(new Transform(layer));            
        }
        public void AddComponent(Component c)
        {
            components[count] = c;
            Engine.AddComponent(c);

            // Matching is by exact type, so subclasses of these types are not cached.
            if( c.GetType() == typeof(Transform) ) transform = c as Transform;
            if( c.GetType() == typeof(Collider) ) collider = c as Collider;
            if( c.GetType() == typeof(Collider2D) ) collider2D = c as Collider2D;

            // The owner is set only after Engine.AddComponent has run, so entity is still unset
            // during that call.
            c.entity = this;
            count++;
        }
        /// <summary>
        /// Returns the first component whose exact type is T, typed as Object, or null. Callers
        /// cast the result.
        /// </summary>
        public Object GetComponent<T>()
        {
            for( int i = 0 ; i < count ; ++i )
                if( components[i].GetType() == typeof(T) ) return components[i];
            return null;
        }
        public void Collission(Collider e)
        {
            for( int i = 0 ; i < count ; ++i )
            {
                components[i].Collission(e);
            }
        }
        public void Collission2D(Collider2D e)
        {
            for( int i = 0 ; i < count ; ++i )
            {
                components[i].Collission2D(e);
            }
        }

        public static Entity NewWithTextRenderer(string s, Layer layer)
        {
            Entity e = new Entity(layer);

            TextRenderer t = new TextRenderer();
            e.AddComponent(t);

            t.text = s;
            e.transform.layer = layer;
            e.transform.localScale = 1f;

            return e;
        }
        public static Entity NewWithRenderer(Texture2D texture2D, Layer layer)
        {
            Entity e = new Entity(layer);
            e.transform.texture2D = texture2D;
            e.transform.layer = layer;
            e.transform.localScale = 1f;

            return e;
        }
        public static Entity NewWithRendererCollider(Texture2D texture2D, Layer layer)
        {
            Entity e = Entity.NewWithRenderer(texture2D, layer);
            e.AddComponent(new Collider());
            // Collider size is the texture's pixel size. Collider converts it to world units with
            // localScale and SpriteToWorld.
            e.collider.width = texture2D.Width;
            e.collider.height = texture2D.Height;
            return e;
        }
        public static Entity NewWithRendererCollider2D(Texture2D texture2D, Layer layer)
        {
            Entity e = Entity.NewWithRenderer(texture2D, layer);
            e.AddComponent(new Collider2D());
            // The 2D collider uses pixel size directly, since Collider2D multiplies it by
            // transform.Scale in screen space.
            e.collider2D.width = texture2D.Width;
            e.collider2D.height = texture2D.Height;
            return e;
        }
    }
}
