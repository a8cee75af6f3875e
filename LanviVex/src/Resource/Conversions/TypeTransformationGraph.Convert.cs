/*
 * Converts an object by asking Dijkstra's algorithm, weighted by edgeWeight, for the cheapest
 * chain of transformation edges from the object's type to the wanted type, then applying each edge
 * in order.
 */
using QuickGraph.Algorithms;
using System;
using System.Collections.Generic;

namespace LanviVex.Resource.Conversions
{
    public partial class TypeTransformationGraph
    {
        /// <summary>
        /// Converts an object along the shortest path of transformations to the given type
        /// </summary>
        public object Convert(object obj, Type to)
        {
            // An object that already is a to, including a subclass of it, is returned without
            // searching the graph.
            if (to.IsInstanceOfType(obj))
            {
                return obj;
            }

            Type fromVertex = GetNearestPossibleVertexFrom(obj.GetType());
            Type toVertex = GetNearestPossibleVertexTo(to);
            IEnumerable<TypeTransformationEdge> path = null;
            // Throws when either type has no usable vertex or no path joins them; the exception
            // names the object's runtime type.
            if (fromVertex == null || toVertex == null || !Graph.ShortestPathsDijkstra(edgeWeight, fromVertex)(toVertex, out path))
            {
                throw new UnableToTransformException(obj.GetType(), to, null);
            }

            foreach (var edge in path)
            {
                obj = edge.Transform(obj);
            }
            return obj;
        }
    }
}
