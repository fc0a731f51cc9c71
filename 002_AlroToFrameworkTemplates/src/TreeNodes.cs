using System.Collections.Generic;

namespace AlroTo.Framework.Templates
{
    /// <summary>
    /// The tree a node belongs to; its nodes write their errors into Messsages.
    /// </summary>
    public class TreeNodes
    {
        public readonly List<string> Messsages = new List<string>();
    }
}
