/*
 * Runs commands described in XML by reflection: each child element of the root names a command,
 * which is matched to a parameter type tagged with CommandParamAttribute. The tagged properties of
 * that type are then filled from the element's attributes. The parameter type leads to an
 * implementor class tagged with CommandImplementorAttribute. A fresh instance of that class
 * receives the parameter object through every public method whose CommandExecutorAttribute names
 * that type. One shared instance holds the assemblies to search and two caches of resolved types,
 * and InitializeEngine must supply assemblies before InvokeCommands will run.
 */
namespace JaltaNix.Command
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    #endregion

    public class CommandEngine
    {
        /// <summary>
        /// Lazily created single instance handed out by Invoker; the private constructor keeps
        /// other code from creating more.
        /// </summary>
        private static CommandEngine _dyInvoker;
        /// <summary>
        /// Assemblies searched, in list order, for parameter and implementor types;
        /// InitializeEngine replaces their contents.
        /// </summary>
        private readonly List<Assembly> _assemblies = new List<Assembly>();

        /// <summary>
        /// Maps an XML element local name to its parameter type. Only successful lookups are
        /// stored, so an unknown name is searched for again on every use.
        /// </summary>
        private readonly Dictionary<string, Type> _commandParamTypes;
        /// <summary>
        /// Maps a parameter type to the implementor class found for it, filled the same way as the
        /// name cache.
        /// </summary>
        private readonly Dictionary<Type, Type> _commandImplementorTypes;

        private CommandEngine()
        {
            this._commandImplementorTypes = new Dictionary<Type, Type>();
            this._commandParamTypes = new Dictionary<string, Type>();
        }

        public static CommandEngine Invoker
        {
            get { return _dyInvoker ?? (_dyInvoker = new CommandEngine()); }
        }

        public void InitializeEngine(List<Assembly> assemblies)
        {
            if (assemblies == null) throw new ArgumentNullException("assemblies");

            // Replaces rather than appends. The type caches are left untouched, so names resolved
            // before a second call keep their earlier types.
            this._assemblies.Clear();
            this._assemblies.AddRange(assemblies);
        }

        public void InvokeCommands(XDocument commandDocument)
        {
            if (commandDocument == null)
            {
                throw new ArgumentNullException("commandDocument");
            }

            // With no assemblies no command could resolve, so an uninitialized engine fails here
            // instead of silently doing nothing.
            if (this._assemblies.Count == 0)
            {
                throw new Exception("Engine not initialize");
            }

            if (commandDocument.Root == null)
            {
                throw new Exception("Command xml is empty");
            }

            // Only direct children of the root are commands, run in document order; deeper
            // elements are never visited.
            foreach (XElement command in commandDocument.Root.Elements())
            {
                this.InvokeCommand(command);
            }
        }

        private void InvokeCommand(XElement command)
        {
            // LocalName drops any XML namespace, so elements in different namespaces with the same
            // local name resolve to the same command.
            string commandName = command.Name.LocalName;
            Type commandParamType = this.GetCommadParamType(commandName);

            // An element with no matching parameter type, or whose parameter type has no
            // implementor, is skipped without an error.
            if (commandParamType != null)
            {
                Type commandType = this.GetCommadImplementorType(commandParamType);
                if (commandType == null)
                {
                    return;
                }

                object commandParamObject = this.GetCommandParamInstance(command, commandParamType);
                
                // A new implementor is created for each element, so executors keep no state
                // between commands; the type needs a public parameterless constructor.
                object commandImplementorObject = commandType.Assembly.CreateInstance(commandType.FullName);
                if (commandImplementorObject == null)
                {
                    return; 
                }

                IEnumerable<MethodInfo> cmdExecutors = GetCommandExecutors(commandImplementorObject, commandParamObject);

                // Every matching executor runs, in the order reflection returns the methods, and
                // each receives the same parameter object. An exception thrown inside one is
                // wrapped in TargetInvocationException and stops all remaining commands.
                foreach (MethodInfo commandMethod in cmdExecutors)
                {
                    commandMethod.Invoke(commandImplementorObject, new object[] { commandParamObject });
                }
            }
        }

        /// <summary>
        /// Selects public methods of the implementor, inherited ones included, whose
        /// CommandExecutorAttribute names exactly the runtime type of the parameter object. A
        /// method tagged for a base class of that type does not match.
        /// </summary>
        private IEnumerable<MethodInfo> GetCommandExecutors(object commandImplementorObject, object commandParam)
        {
            return commandImplementorObject.GetType().GetMethods().ToList().FindAll(
                info =>
                    {
                        if (info.GetCustomAttributes(typeof(CommandExecutorAttribute), false).Length > 0)
                        {
                            return true;
                        }
                        return false;
                    }).FindAll(
                        t =>
                        {
                            // The attribute is not marked AllowMultiple, so a method carries at
                            // most one and returning on the first is enough.
                            foreach (object executorAttr in t.GetCustomAttributes(typeof(CommandExecutorAttribute), false))
                            {
                                return (((CommandExecutorAttribute)executorAttr).CommandType == commandParam.GetType());
                            }
                            return false;
                        });
        }


        /// <summary>
        /// Creates the parameter object and copies each XML attribute onto the property whose
        /// CommandPropertyAttribute name equals the attribute's local name; unmatched attributes
        /// are ignored. Values are assigned as the raw string, so a tagged property must accept a
        /// string or SetValue throws.
        /// </summary>
        private object GetCommandParamInstance(XElement command, Type commadType)
        {
            // The true argument makes the type name match ignore case; a public parameterless
            // constructor is required.
            object commandObject = commadType.Assembly.CreateInstance(commadType.FullName, true);
            IEnumerable<XAttribute> attributes = command.Attributes();
            if (commandObject == null) return null;

            Type commandConverterType = commandObject.GetType();

            foreach (XAttribute commdAttr in attributes)
            {
                PropertyInfo commandConverterProp = null;
                string name = commdAttr.Name.LocalName;
                string value = commdAttr.Value;

                foreach (PropertyInfo prop in
                    commandConverterType.GetProperties().ToList().FindAll(
                        prop => prop.GetCustomAttributes(typeof(CommandPropertyAttribute), false).Any()))
                {
                    if (prop == null)
                    {
                        continue;
                    }

                    foreach (object attr in prop.GetCustomAttributes(typeof(CommandPropertyAttribute), false))
                    {
                        if (((CommandPropertyAttribute)attr).CommandProp == name)
                        {
                            commandConverterProp = prop;
                            break;
                        }
                    }

                    // Read-only properties are passed over rather than failing.
                    if (commandConverterProp == null || !commandConverterProp.CanWrite) continue;
                    try
                    {
                        commandConverterProp.SetValue(commandObject, value, null);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }

            return commandObject;
        }


        /// <summary>
        /// Searches assemblies in list order and stops at the first type whose
        /// CommandParamAttribute name equals the element name. The names are compared with
        /// case-sensitive ordinal equality. For example, element Copy matches a class tagged
        /// CommandParam("Copy") but not one tagged "copy".
        /// </summary>
        private Type GetCommadParamType(string commandName)
        {
            Type cmdType = null;

            if (!this._commandParamTypes.ContainsKey(commandName))
            {
                foreach (Assembly assembly in this._assemblies)
                {
                    // GetTypes throws ReflectionTypeLoadException when an assembly contains types
                    // that cannot load, which ends the whole InvokeCommands call.
                    cmdType =
                        assembly.GetTypes().ToList().FindAll(
                            t =>
                                {
                                    if (t.GetCustomAttributes(typeof(CommandParamAttribute), false).Length > 0)
                                    {
                                        return true;
                                    }

                                    return false;
                                }
                                ).Find(
                                    t =>
                                        {
                                            // Returns on the first attribute reflection yields, so
                                            // when a type carries several CommandParamAttribute
                                            // only that one is compared.
                                            foreach (
                                                object commandAttr in t.GetCustomAttributes(typeof(CommandParamAttribute), false))
                                            {
                                                return (((CommandParamAttribute)commandAttr).CommandName == commandName);
                                            }
                                            return false;
                                        });

                    if (cmdType != null)
                    {
                        break;
                    }
                }

                if (cmdType != null && !this._commandParamTypes.ContainsKey(commandName))
                {
                    this._commandParamTypes.Add(commandName, cmdType);
                }
            }
            else
            {
                this._commandParamTypes.TryGetValue(commandName, out cmdType);
            }

            return cmdType;
        }

        /// <summary>
        /// Performs the same cached search as GetCommadParamType.
        /// CommandImplementorAttribute.CommandType is compared by exact type equality, so an
        /// implementor tagged for a base parameter type is not found.
        /// </summary>
        private Type GetCommadImplementorType(Type commandParamType)
        {
            Type cmdType = null;

            if (!this._commandImplementorTypes.ContainsKey(commandParamType))
            {
                foreach (Assembly assembly in this._assemblies)
                {
                    cmdType =
                        assembly.GetTypes().ToList().FindAll(
                            t =>
                                {
                                    if (t.GetCustomAttributes(typeof(CommandImplementorAttribute), false).Length > 0)
                                    {
                                        return true;
                                    }

                                    return false;
                                }
                                ).Find(
                                    t =>
                                        {
                                            // Only the first CommandImplementorAttribute
                                            // reflection returns is compared, although the
                                            // attribute allows several per class.
                                            foreach (
                                                object commandAttr in
                                                    t.GetCustomAttributes(typeof(CommandImplementorAttribute), false))
                                            {
                                                return
                                                    (((CommandImplementorAttribute)commandAttr).CommandType ==
                                                     commandParamType);
                                            }
                                            return false;
                                        });

                    if (cmdType != null)
                    {
                        break;
                    }
                }

                if (cmdType != null && !this._commandImplementorTypes.ContainsKey(commandParamType))
                {
                    this._commandImplementorTypes.Add(commandParamType, cmdType);
                }
            }
            else
            {
                this._commandImplementorTypes.TryGetValue(commandParamType, out cmdType);
            }

            return cmdType;
        }
    }
}
