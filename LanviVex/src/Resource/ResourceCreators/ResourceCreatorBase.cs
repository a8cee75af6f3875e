/*
 * Generic base for resource creators. Subclasses create and dispose of a resource of type T and
 * register transformations that let an untyped resource be converted to T or to another type. The
 * transformation graph is built on first use, and Populate runs once at that point.
 */
using System;
using System.Text;
using LanviVex.Resource.Conversions;

namespace LanviVex.Resource.ResourceCreators
{
    public abstract class ResourceCreatorBase<T> : IResourceCreator
    {
        private TypeTransformationGraph graph;
        protected abstract void DoDispose(T type);
        protected abstract T DoCreateResource();
        protected abstract void Populate(TypeTransformationGraph graph);
        public void Dispose(object resource)
        {
            if (resource == null)
                throw new ArgumentNullException("resource");

            this.DoDispose(this.Graph.Convert<T>(resource));
        }

        private TypeTransformationGraph Graph
        {
            get
            {
                if (this.graph == null)
                {
                    this.graph = new TypeTransformationGraph();
                    this.Populate(this.graph);
                }
                return this.graph;
            }
        }

        /// <summary>
        /// Adding a transformation first runs Populate if the graph does not exist yet.
        /// </summary>
        protected void Add(TypeTransformation trans)
        {
            this.Graph.Add(trans);
        }

        public U TransformTo<U>(object resource)
        {
            if (resource == null)
                throw new ArgumentNullException("resource");

            // A resource that is already of type U is returned as it is, without consulting the
            // graph.
            if (resource is U)
                return (U)resource;

            return this.Graph.Convert<U>(resource);
        }



        public object CreateResource()
        {
            return this.DoCreateResource();
        }
    }
}
