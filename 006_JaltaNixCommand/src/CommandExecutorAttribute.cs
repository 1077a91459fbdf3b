/*
 * Marks a method as an executor that CommandEngine calls with the parameter object when that
 * object's type equals CommandType.
 */
namespace JaltaNix.Command
{
    using System;

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandExecutorAttribute : Attribute
    {
        private readonly Type _commandType;

        public CommandExecutorAttribute(Type commandType)
        {
            this._commandType = commandType;
        }

        public Type CommandType
        {
            get { return _commandType; }
        }
    }
}
