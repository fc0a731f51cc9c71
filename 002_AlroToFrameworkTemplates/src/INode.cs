using System.Text;
using System.Xml;

namespace AlroTo.Framework.Templates
{
    /// <summary>
    /// A node of a template tree; BaseNode is the common implementation.
    /// </summary>
    public interface INode
    {
        void Process(StringBuilder sb, int ident, int ordem);
        void ToXML(StringBuilder sb, int ident, int level);
        void FromXML(XmlNode no);
        INode Add(INode node);

        int Level { get; set; }
        INode Parent { get; set; }
        TreeNodes Tree { get; set; }
        NodeList ChildNodes { get; }
        IGetAsString DataContext { get; set; }
    }

    /// <summary>
    /// The data a node reads its values from.
    /// </summary>
    public interface IGetAsString
    {
    }
}
