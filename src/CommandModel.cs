using System;

namespace Agilent.MassSpectrometry.CommandModel
{
    /// <summary>
    /// Names a command class; the start finds a command by this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Marks the constructor a command is built through when it is replayed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor, Inherited = false)]
    public sealed class CommandEntryAttribute : Attribute
    {
    }

    /// <summary>
    /// The exception a command throws when it fails.
    /// </summary>
    public class ApplicationCommandException : Exception
    {
        public ApplicationCommandException(string message) : base(message)
        {
        }

        public ApplicationCommandException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Agilent.MassSpectrometry.CommandModel.Model
{
    public enum CommandType
    {
        Modify,
        AppModify,
        QuantitationCommand,
        EditType
    }
}

namespace Agilent.MassSpectrometry.CommandModel.CommandVariant
{
}

namespace Agilent.MassSpectrometry.WorkflowModel
{
}
