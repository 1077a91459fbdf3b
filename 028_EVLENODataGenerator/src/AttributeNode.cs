namespace EVLENO.DataGenerator
{
    /// <summary>
    /// Class used to represent a generic node attribute.
    /// Extends the Node class.
    /// </summary>
    public class AttributeNode : Node
    {
        /// <summary>
        /// Constructor for the Attribute Node class. Allows to instantiate and set the name and value
        /// of a node attribute.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="value">The value of the node.</param>
        public AttributeNode(string name, string value) : base(name, value) { }

        /// <summary>
        /// Constructor for the Attribute Node class. Allows to instantiate and set the name and inner text,
        /// value of a node attribute.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="innerText">The inner text value of the node.</param>
        public AttributeNode(string name, string innerText, string sequence, int groupId)
            : base(name, innerText, sequence, groupId) { }
    }
}
