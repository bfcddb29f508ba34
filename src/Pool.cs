using System.Collections.Generic;

namespace RainbowDriver
{
    /// <summary>
    /// Holds the members of one kind for reuse. Get hands out a free member, initialized, or null
    /// when all are in use; Add registers a new member and initializes it.
    /// </summary>
    class Pool
    {
        List<Poolable> members = new List<Poolable>();

        public Poolable Get()
        {
            foreach (Poolable p in members)
            {
                if (!p.IsActive())
                {
                    p.Initialize();
                    return p;
                }
            }
            return null;
        }

        public void Add(Poolable p)
        {
            members.Add(p);
            p.Initialize();
        }
    }
}
