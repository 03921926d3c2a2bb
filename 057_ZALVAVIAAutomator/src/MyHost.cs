using System;
using System.Globalization;
using System.Threading;
using System.Management.Automation.Host;

namespace ZALVAVIA.Automator.PowerShell.Host
{
    /// <summary>
    /// The host the hosted PowerShell actions give their runspace: it has no console (no UI), takes
    /// the culture of the calling thread and records an exit a script asks for.
    /// </summary>
    public class MyHost : PSHost
    {
        private readonly Guid _instanceId = Guid.NewGuid();
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;

        public bool ShouldExit { get; private set; }

        public int ExitCode { get; private set; }

        public override string Name => "ZALVAVIA Automator";

        public override Version Version => new Version(1, 0);

        public override Guid InstanceId => _instanceId;

        public override PSHostUserInterface UI => null;

        public override CultureInfo CurrentCulture => _culture;

        public override CultureInfo CurrentUICulture => _uiCulture;

        public override void SetShouldExit(int exitCode)
        {
            ShouldExit = true;
            ExitCode = exitCode;
        }

        public override void EnterNestedPrompt()
        {
            throw new NotImplementedException("Nested prompts are not supported by this host.");
        }

        public override void ExitNestedPrompt()
        {
            throw new NotImplementedException("Nested prompts are not supported by this host.");
        }

        public override void NotifyBeginApplication()
        {
        }

        public override void NotifyEndApplication()
        {
        }
    }
}
