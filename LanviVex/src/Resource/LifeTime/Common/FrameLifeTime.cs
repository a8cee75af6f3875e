/*
 * Ties each created resource to an attributed method on the live call stack, keeping (resource,
 * method) pairs in a stack. Every get first reconciles that stack with the call stack. It finds
 * the nearest marked method and the deepest frame still matching stored methods, disposes
 * resources above that point, and pushes a new one when the marked method has none. The top
 * resource is then converted to the requested type, and Clean disposes all resources, newest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace LanviVex.Resource.LifeTime.Common
{
	/// <summary>
	/// Dispose on exiting of top most method marked with the given attribute.
	/// </summary>
	public class FrameLifeTime:ResourceLifeTimeManager
	{
		private Type attributeType;
		private Stack<Pair<object, MethodBase>> resources;
		public FrameLifeTime(Type attrType) 
		{
			if (attrType == null)
			{
				throw new ArgumentNullException("attrType");
			}
			if (!attrType.IsSubclassOf(typeof(Attribute)))
			{
				throw new InvalidOperationException("attrType must be an attribute");
			}
			this.attributeType = attrType;
		}


		public Stack<Pair<object, MethodBase>> Resources
		{
			get
			{
				if (resources == null)
				{
					resources = new Stack<Pair<object, MethodBase>>();
				}
				return resources;
			}
		}
		private void Pop()
		{
			Creator.Dispose(Resources.Pop().o1);
		}
		private MethodBase Push(MethodBase meth)
		{
			Pair<object, MethodBase> pair = new Pair<object, MethodBase>() { o1 = Creator.CreateResource(), o2 = meth };
			Resources.Push(pair);
			return meth;
		}

		protected override void DoClean()
		{
			if (resources != null)
			{
				while (Resources.Count != 0)
				{
					this.Pop();
				}
			}
		}
		protected override T DoGet<T>()
		{
			this.UpdateStack();
			object instance = Resources.Peek().o1;
			return Creator.TransformTo<T>(instance);
		}

		private void UpdateStack()
		{
			MethodBase markedMethod = FindMarkedMethod();
			if (markedMethod == null)
			{
				throw new InvalidOperationException("no method marked with " + attributeType.Name + " on the call stack");
			}
			MethodBase commonAncestor = FindCommonAncestor();
			if (commonAncestor == null)
			{
				DoClean();
				Push(markedMethod);
				return;
			}
			// Disposes resources until the top belongs to the shared frame or to the marked method
			// itself.
			while (!commonAncestor.Equals(Resources.Peek().o2) && !markedMethod.Equals(Resources.Peek().o2))
			{
				Pop();
			}

			// The marked method already owns the top resource, so that resource is reused.
			if (commonAncestor.Equals(markedMethod))
			{
				return;
			}

			if (commonAncestor.Equals(Resources.Peek().o2))
			{
				Push(markedMethod);
			}
		}
		private MethodBase FindMarkedMethod()
		{
			// Frame 0 is the innermost call, so the first match is the marked method nearest to
			// the caller.
			StackFrame[] frames = new StackTrace().GetFrames();
			foreach (StackFrame frame in frames)
			{
				object[] attributes = frame.GetMethod().GetCustomAttributes(attributeType, true);
				if (attributes.Length > 0)
				{
					return frame.GetMethod();
				}
			}
			return null;
		}
		private MethodBase FindCommonAncestor()
		{

			// Copying a stack reverses it, so pairs pop oldest first and are matched against
			// frames ordered outermost first. Each search starts after the last match.
			Stack<Pair<object, MethodBase> > stack = new Stack<Pair<object, MethodBase>>(Resources); 
			StackFrame[] frames = new StackTrace().GetFrames().Reverse().ToArray();
			int commonIndex = -1;
			while (stack.Count > 0)
			{
				Pair<object, MethodBase> curr = stack.Pop();
				for (int i = commonIndex + 1; i < frames.Length; i++)
				{
					if (curr.o2.Equals(frames[i].GetMethod()))
					{
						commonIndex = i;
						break;
					}
				}
			}
			if (commonIndex == -1)
			{
				return null;
			}

			return frames[commonIndex].GetMethod();
		}
	}	
}
