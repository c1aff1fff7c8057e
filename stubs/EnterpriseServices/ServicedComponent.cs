// Stand-in of COM+ (System.EnterpriseServices): only the types and members that the project calls.
// Mono's own ServicedComponent.Dispose() throws NotImplementedException, so the projects reference
// this plain assembly instead. Components run in-process; the attributes only describe them.
using System;

namespace System.EnterpriseServices
{
    public abstract class ServicedComponent : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public enum TransactionOption { Disabled, NotSupported, Supported, Required, RequiresNew }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionOption val) { Value = val; }
        public TransactionOption Value { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SynchronizationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrivateComponentAttribute : Attribute
    {
    }

    /// <summary>
    /// Nothing reads this in this stub; under COM+ a method marked true commits its transaction on
    /// return and aborts it on an exception.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AutoCompleteAttribute : Attribute
    {
        public AutoCompleteAttribute() : this(true) { }
        public AutoCompleteAttribute(bool val) { Value = val; }
        public bool Value { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
    public sealed class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string desc) { Value = desc; }
        public string Value { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ApplicationNameAttribute : Attribute
    {
        public ApplicationNameAttribute(string name) { Value = name; }
        public string Value { get; }
    }
}
