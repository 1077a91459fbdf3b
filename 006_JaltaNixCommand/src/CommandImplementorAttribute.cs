/*
 * Tags a class as implementing commands whose parameter type is CommandType; CommandEngine creates
 * one instance per matching XML element.
 */
namespace JaltaNix.Command
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CommandImplementorAttribute : Attribute
    {
        private readonly Type _commandType;

        public CommandImplementorAttribute(Type commandType)
        {
            this._commandType = commandType;
        }

        public Type CommandType
        {
            get { return _commandType; }
        }
    }
}
