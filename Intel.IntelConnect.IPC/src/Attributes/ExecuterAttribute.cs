using System;

namespace Intel.IntelConnect.IPC.Attributes
{
    /// <summary>
    /// Name under which the clients call an executer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ExecuterAttribute : Attribute
    {
        /// <summary>
        /// The name is stored as given; null or empty names are not rejected here.
        /// </summary>
        public ExecuterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Name of an executer and the messages it takes and returns.
    /// </summary>
    public class ExecuterAttribute<TRequestMsg, TResponseMsg> : ExecuterAttribute
    {
        /// <summary>
        /// The type arguments only record the request and response message types; the name is
        /// handled by the base class.
        /// </summary>
        public ExecuterAttribute(string name) : base(name)
        {
        }
    }
}
