/*
 * Base template tree node holding its level, parent, owning tree, child list and data context,
 * with empty virtual Process, ToXML and FromXML hooks for subclasses. Add links children to this
 * node, and ProcessChildNodes passes the same builder, indent and order to each child in list
 * order. AddError writes exception messages into the tree's message list. InitParams gathers
 * parameter names found after "$$$" markers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using AlroTo.Framework.Core;

namespace AlroTo.Framework.Templates
{
    public class BaseNode : INode
    {
        #region Variáveis privadas
        private int level;

        private INode parent;

        private TreeNodes tree;

        private NodeList childNodes;

        private IGetAsString dataContext;

        #endregion

        #region Construtores
        public BaseNode() {
            // The list gets this node as its owner, and ChildNodes has no setter, so the list is
            // created once per node.
            childNodes = new NodeList(this);
        }
        #endregion

        #region Métodos da Interface INode
        public virtual void Process(StringBuilder sb, int ident, int ordem)
        {
        }

        public virtual void ToXML(StringBuilder sb, int ident, int level)
        {
        }

        public virtual void FromXML(XmlNode no)
        {
        }

        public INode Add(INode node)
        {
            // Parent is set before the node joins the list, and the result of NodeList.Add is
            // returned.
            node.Parent = this;
            return childNodes.Add(node);
        }

        protected void ProcessChildNodes(StringBuilder sb, int ident, int ordem)
        {
            foreach (INode item in childNodes) 
                item.Process(sb, ident, ordem);
        }

        protected void AddError(Exception e)
        {
            // When no Tree is assigned, nothing is recorded.
            if (Tree != null) {
                Tree.Messsages.Add("Classe: " + GetType().Name);
                Tree.Messsages.Add("  Erro: " + e.Message);
                if (e.InnerException != null) {
                    Tree.Messsages.Add("        " + e.InnerException.Message);
                    // Only the first two levels of inner exceptions are reported.
                    if (e.InnerException.InnerException != null) 
                        Tree.Messsages.Add("        " + e.InnerException.InnerException.Message);
                }
                // A blank entry ends each error's block of messages.
                Tree.Messsages.Add("");
            }
        }
        #endregion

        #region Propriedades da Interface INode
        public int Level {
            get { return level; }
            set { level = value; }
        }

        public INode Parent {
            get { return parent; }
            set { parent = value; }
        }

        public TreeNodes Tree
        {
            get { return tree; }
            set { tree = value; }
        }

        public NodeList ChildNodes {
            get { return childNodes; }
        }

        public IGetAsString DataContext {
            get { return dataContext; }
            set { dataContext = value; }
        }
        #endregion

        protected void InitParams(List<string> parameters, string text) {
            // The list is cleared first, so repeated calls do not accumulate names.
            parameters.Clear();
            int pos = 0;
            // Each search starts just past the previous marker, and a name is added only the first
            // time it appears, keeping first-seen order.
            while ((pos = text.IndexOf("$$$", pos)) > -1) {
                pos += "$$$".Length;
                string param = StringUtils.GetSubString(text, pos, '(', ')');
                if (!parameters.Contains(param)) parameters.Add(param);
            }
        }
    }
}
