/*
 * Links a property to the XML attribute whose local name equals CommandProp, so CommandEngine can
 * assign that attribute's string value.
 */
namespace JaltaNix.Command
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class CommandPropertyAttribute : Attribute
    {
        private readonly string _commandProp;

        public CommandPropertyAttribute(string name)
        {
            this._commandProp = name;
        }

        public string CommandProp
        {
            get { return _commandProp; }
        }
    }
}
