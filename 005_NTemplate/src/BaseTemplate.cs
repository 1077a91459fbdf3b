/*
 * Abstract base for templates, holding a name, a parameter array, child templates and a
 * per-instance map of parameter values keyed by ParamName; subclasses supply the applicability
 * checks and ApplyTemplate.
 */
using System;
using System.Collections.Generic;

namespace NTemplate
{
    /// <summary>
    /// Exposes the fields that all template classes must have or inherit from.
    /// </summary>
    public abstract class BaseTemplate<T, TT> : ITemplate<T, TT>
    {
        #region Constructors

        protected BaseTemplate()
            : base()
        {
        }

        protected BaseTemplate(IParameter[] parameters)
            : this()
        {
            // Parameters are set only here or by subclasses, so the parameterless constructor
            // leaves them null.
            this.Parameters = parameters;
        }

        #endregion

        #region Properties

        public string Name { get; set; }
        public IParameter[] Parameters { get; protected set; }

        public IEnumerable<ITemplate<T, TT>> Children { get; set; }

        public abstract TT ApplyTemplate(T dataContext);
        public virtual bool IsGroupTemplate { get { return false; } }
        /// <summary>
        /// Keyed by ParamName, so parameters sharing a name share one entry and the last value set
        /// wins.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        #endregion

        #region Methods

        public abstract bool IsApplicable(T datacontext);
        public abstract bool IsMatchApplicable(T datacontext);

        #endregion

        public virtual void SetParamValue(IParameter parameter, string value)
        {
            _values[parameter.ParamName] = value;
        }

        public virtual string GetParamValue(IParameter parameter)
        {
            // An unknown name yields an empty string instead of throwing.
            if (!_values.ContainsKey(parameter.ParamName))
                return string.Empty;
            return _values[parameter.ParamName];
        }

        public object Clone()
        {
            // Builds a fresh instance of the runtime type through its parameterless constructor,
            // so name, parameters, children and stored values are not carried over.
            return Activator.CreateInstance(GetType());
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
