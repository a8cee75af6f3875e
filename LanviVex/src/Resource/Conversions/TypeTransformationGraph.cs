/*
 * Holds registered type transformations and turns them into a directed graph of types, where each
 * transformation adds a forward edge and, when invertible, a reverse edge. The graph is built
 * lazily on first access and dropped on every Add, so it matches the current list. Lookup helpers
 * map a requested source or target type onto a type already in the graph, and the generic Convert
 * casts the result of the non-generic one.
 */
using QuickGraph;
using QuickGraph.Algorithms;
using QuickGraph.Algorithms.ShortestPath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanviVex.Resource.Conversions
{
    public partial class TypeTransformationGraph
    {
        List<TypeTransformation> transformations;

        private List<TypeTransformation> Transformations
        {
            get
            {
                if (transformations == null)
                {
                    transformations = new List<TypeTransformation>();
                }
                return transformations;
            }
        }

        /// <summary>
        /// Null transformations are ignored; any other addition discards the cached graph so the
        /// next Graph access rebuilds it with this one included.
        /// </summary>
        public void Add(TypeTransformation trans)
        {
            if (trans != null)
            {
                Transformations.Add(trans);
                InvalidateGraph();
            }
        }

        private void InvalidateGraph()
        {
            graph = null;
        }

        /// <summary>
        /// Edge that walks a transformation forward, or backward when invert is set, swapping
        /// Source and Target and calling InvertTransform instead of Transform.
        /// </summary>
        class TypeTransformationEdge : IEdge<Type>
        {
            TypeTransformation trans;
            bool invert;
            public TypeTransformationEdge(TypeTransformation trans, bool invert)
            {
                if (trans == null)
                {
                    throw new ArgumentNullException("trans");
                }
                this.trans = trans;
                this.invert = invert;
            }

            public object Transform(object obj)
            {
                if (invert)
                {
                    return trans.InvertTransform(obj);
                }
                else
                {
                    return trans.Transform(obj);
                }
            }

            public Type Source
            {
                get
                {
                    if (invert)
                    {
                        return trans.To;
                    }
                    return trans.From;
                }
                
            }

            public Type Target
            {
                get
                {
                    if (invert)
                    {
                        return trans.From;
                    }
                    return trans.To;
                }
            }
        }

        BidirectionalGraph<Type, TypeTransformationEdge> graph;
        private BidirectionalGraph<Type, TypeTransformationEdge> Graph
        {
            get
            {
                if (graph == null)
                {
                    graph = new BidirectionalGraph<Type, TypeTransformationEdge>();
                    Construct(graph);
                }
                return graph;
            }
        }

        /// <summary>
        /// Vertices are added only if absent, so transformations sharing a type meet at one vertex.
        /// </summary>
        private void Construct(BidirectionalGraph<Type, TypeTransformationEdge> graph)
        {
            foreach (var trans in Transformations)
            {
                if (!graph.ContainsVertex(trans.From))
                {
                    graph.AddVertex(trans.From);
                }
                if (!graph.ContainsVertex(trans.To))
                {
                    graph.AddVertex(trans.To);
                }
                TypeTransformationEdge edge = new TypeTransformationEdge(trans, false);
                graph.AddEdge(edge);
                if (trans.CanInvertTransform)
                {
                    TypeTransformationEdge invertEdge = new TypeTransformationEdge(trans, true);
                    graph.AddEdge(invertEdge);
                }
            }
        }

        /// <summary>
        /// Every edge weighs 1, so a path's total weight equals its number of conversion steps.
        /// </summary>
        static Func<TypeTransformationEdge, double> edgeWeight = a => 1;

        /// <summary>
        /// Returns the type itself if it is a vertex, otherwise the first vertex in the graph's
        /// enumeration order whose values can be assigned to it, such as an implementing class for
        /// an interface; null when none fits.
        /// </summary>
        private Type GetNearestPossibleVertexTo(Type to)
        {
            if (to == null)
            {
                return null;
            }
            if (Graph.ContainsVertex(to))
            {
                return to;
            }
            foreach (var vertex  in Graph.Vertices)
            {
                if (to.IsAssignableFrom(vertex))
                {
                    return vertex;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches upward: exact vertex first, then each implemented interface, then the base type
        /// recursively, ending with null once BaseType is null, as for object and interfaces. A
        /// FileInfo with only FileSystemInfo registered resolves to FileSystemInfo through the base
        /// type.
        /// </summary>
        private Type GetNearestPossibleVertexFrom(Type from)
        {
            if (from == null)
            {
                return null;
            }
            if (Graph.ContainsVertex(from))
            {
                return from;
            }

            foreach (var intf in from.GetInterfaces())
            {
                var vertex = GetNearestPossibleVertexFrom(intf);
                if (vertex != null)
                {
                    return vertex;
                }
            }

            return GetNearestPossibleVertexFrom(from.BaseType);
        }

        public To Convert<To>(object obj)
        {
            return (To)Convert(obj, typeof(To));
        }
    }
}
