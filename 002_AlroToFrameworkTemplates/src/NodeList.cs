/*
 * Holds one node's children in a list and returns them in insertion order; nothing here sorts or
 * removes them, and enumeration walks the list directly.
 */
using System.Collections;
using System.Collections.Generic;

namespace AlroTo.Framework.Templates
{
    /// <summary>
    /// The children of one node, in the order they were added.
    /// </summary>
    public class NodeList : IEnumerable<INode>
    {
        private readonly INode owner;
        private readonly List<INode> nodes = new List<INode>();

        public NodeList(INode owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Appends without checks, so a null or an already added node is stored again; returning
        /// the argument lets a caller add a node and keep a reference in one step.
        /// </summary>
        public INode Add(INode node)
        {
            nodes.Add(node);
            return node;
        }

        public IEnumerator<INode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
