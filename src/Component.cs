/*
 * Serves as the base for behaviour attached to an Entity. It carries the active flag and the
 * owning entity, and forwards transform and collider lookups to that entity. Its virtual Update,
 * collision and Render hooks do nothing unless overridden.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class Component
    {
        public bool active;
        /// <summary>
        /// Set by Entity.AddComponent. The transform, collider and collider2D accessors read
        /// through it, so they throw NullReferenceException before the component is attached.
        /// </summary>
        public Entity entity;

        public Transform transform
        { get { return entity.transform; } }
        public Collider collider
        { get { return entity.collider; } }
        public Collider2D collider2D
        { get { return entity.collider2D; } }


        public Component()
        {
            // Components start active.
            active = true;
        }

        public virtual void Update(float dt)
        {
        }

        public virtual void Collission(Collider e)
        {
        }
        public virtual void Collission2D(Collider2D e)
        {
        }

        public virtual void Render(Layer layer)
        {
        }

    }
}
