// Stand-in for System.Management.Automation: the cmdlet base and attributes 057's cmdlets use,
// and the PowerShell pipeline 057's hosted actions build. There is no PowerShell engine here:
// the pipeline keeps its commands, and Invoke reports that PowerShell is not available.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public static class VerbsCommon
    {
        public const string Get = "Get";
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CmdletAttribute : Attribute
    {
        public CmdletAttribute(string verbName, string nounName)
        {
            VerbName = verbName;
            NounName = nounName;
        }

        public string VerbName { get; }
        public string NounName { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ParameterAttribute : Attribute
    {
        public bool Mandatory { get; set; }
        public int Position { get; set; }
    }

    /// <summary>
    /// Base of a cmdlet; WriteObject hands its output to the pipeline that runs it.
    /// </summary>
    public abstract class Cmdlet
    {
        internal readonly List<object> Output = new List<object>();

        protected virtual void EndProcessing()
        {
        }

        /// <summary>
        /// With enumerateCollection, a collection is written item by item.
        /// </summary>
        public void WriteObject(object sendToPipeline, bool enumerateCollection)
        {
            if (enumerateCollection && sendToPipeline is IEnumerable items && !(sendToPipeline is string))
                Output.AddRange(items.Cast<object>());
            else
                Output.Add(sendToPipeline);
        }
    }

    /// <summary>
    /// An object the pipeline puts out (none here: Invoke does not run).
    /// </summary>
    public class PSObject
    {
    }

    /// <summary>
    /// One command of a pipeline: a command name or a script text, with its parameters.
    /// </summary>
    public class Command
    {
        public Command(string command, bool isScript)
        {
            CommandText = command;
            IsScript = isScript;
        }

        public string CommandText { get; }
        public bool IsScript { get; }
        public List<KeyValuePair<string, object>> Parameters { get; } = new List<KeyValuePair<string, object>>();
    }

    public class PSCommand
    {
        internal readonly List<Command> Commands = new List<Command>();

        public void Clear() => Commands.Clear();
    }

    public sealed class PowerShell : IDisposable
    {
        private PowerShell()
        {
        }

        public static PowerShell Create() => new PowerShell();

        public Runspace Runspace { get; set; }

        public PSCommand Commands { get; } = new PSCommand();

        public PowerShell AddCommand(string cmdlet)
        {
            Commands.Commands.Add(new Command(cmdlet, false));
            return this;
        }

        public PowerShell AddScript(string script)
        {
            Commands.Commands.Add(new Command(script, true));
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            Commands.Commands.Last().Parameters.Add(new KeyValuePair<string, object>(parameterName, value));
            return this;
        }

        public PowerShell AddParameters(IDictionary parameters)
        {
            foreach (DictionaryEntry parameter in parameters)
                AddParameter((string)parameter.Key, parameter.Value);
            return this;
        }

        /// <summary>
        /// Runs the pipeline: no PowerShell engine is on this machine, so this reports that.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            var first = Commands.Commands.FirstOrDefault();
            throw new NotSupportedException("PowerShell is not available on this machine: cannot run " +
                (first == null ? "an empty pipeline" : (first.IsScript ? "the script" : "'" + first.CommandText + "'")) + ".");
        }

        public void Dispose()
        {
        }
    }
}

namespace System.Management.Automation.Host
{
    public abstract class PSHostUserInterface
    {
    }

    /// <summary>
    /// The host a runspace reports to; the members a host program implements.
    /// </summary>
    public abstract class PSHost
    {
        public abstract string Name { get; }
        public abstract Version Version { get; }
        public abstract Guid InstanceId { get; }
        public abstract PSHostUserInterface UI { get; }
        public abstract System.Globalization.CultureInfo CurrentCulture { get; }
        public abstract System.Globalization.CultureInfo CurrentUICulture { get; }
        public abstract void SetShouldExit(int exitCode);
        public abstract void EnterNestedPrompt();
        public abstract void ExitNestedPrompt();
        public abstract void NotifyBeginApplication();
        public abstract void NotifyEndApplication();
    }
}

namespace System.Management.Automation.Runspaces
{
    using System.Management.Automation.Host;

    public enum RunspaceState
    {
        BeforeOpen,
        Opened,
        Closed
    }

    public class Runspace : IDisposable
    {
        internal Runspace(PSHost host)
        {
            Host = host;
        }

        public PSHost Host { get; }

        public RunspaceState State { get; private set; } = RunspaceState.BeforeOpen;

        public void Open() => State = RunspaceState.Opened;

        public void Close() => State = RunspaceState.Closed;

        public void Dispose() => State = RunspaceState.Closed;
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(PSHost host) => new Runspace(host);
    }
}
