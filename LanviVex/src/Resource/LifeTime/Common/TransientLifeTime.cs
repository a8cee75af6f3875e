/*
 * Hands out a newly created resource on every request, converted to the requested type, and keeps
 * only the latest one. The previous resource is disposed through the creator when it is replaced,
 * and the last one when the lifetime is cleaned.
 */
using LanviVex.Resource;

namespace LanviVex.Resource.LifeTime.Common
{
    public class TransientLifeTime : ResourceLifeTimeManager
    {
        
        private object Resource
        {
            get
            {
                if (resource == null)
                {
                    resource = Creator.CreateResource();
                }
                return resource;
            }
            set
            {
                if (resource != null)
                {
                    Creator.Dispose(resource);
                }
                resource = value;
            }
        }

        protected override void DoClean()
        {
            if (resource != null)
            {
                Creator.Dispose(resource);
                resource = null;
            }
        }

        object resource;

        protected override T DoGet<T>()
        {
            Resource = Creator.CreateResource();
            return Creator.TransformTo<T>(this.Resource);
        }
    }
}
