/*
 * Base for lifetime managers that hold one resource creator. Keep stores the creator, Get requires
 * it and defers to DoGet, and Clean defers to DoClean only once a creator has been kept.
 */
using System;

namespace LanviVex.Resource.LifeTime
{
    public abstract class ResourceLifeTimeManager : IResourceLifeTimeManager
    {
        protected IResourceCreator Creator
        {
            get;
            set;
        }

        public virtual void Keep(IResourceCreator creator)
        {
            if (creator == null)
                throw new ArgumentNullException("creator");

            this.Creator = creator;
        }

        protected abstract void DoClean();
        protected abstract T DoGet<T>();

        public T Get<T>()
        {
            this.EnsureCreatorNotNull();
            return this.DoGet<T>();
        }

        private void EnsureCreatorNotNull()
        {
            if (this.Creator == null)
                throw new InvalidOperationException("creator not set");


        }

        public void Clean()
        {
            // Cleaning before Keep quietly does nothing, whereas Get throws in the same state.
            if (this.Creator == null)
                return;

            this.DoClean();
        }
    }
}
