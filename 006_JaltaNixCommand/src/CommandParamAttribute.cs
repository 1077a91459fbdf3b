/*
 * Tags a class as the parameter type for XML elements whose local name equals CommandName, which
 * CommandEngine compares case-sensitively.
 */
namespace JaltaNix.Command
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CommandParamAttribute : Attribute
    {
        private readonly string _commandName;

        public CommandParamAttribute(string commandName)
        {
            this._commandName = commandName;
        }

        public string CommandName
        {
            get { return _commandName; }
        }
    }
}
