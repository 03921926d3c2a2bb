using System;
using System.Data;

namespace Zalvavia.Data.ORMapper
{
    /// <summary>
    /// Called with each database command before it runs, e.g. to trace it.
    /// </summary>
    public interface IInterceptCommand
    {
        /// <param name="transactionId">Groups the commands of one unit of work.</param>
        /// <param name="entityType">The model type the command reads or writes.</param>
        /// <param name="commandInfo">What the command does.</param>
        /// <param name="dbCommand">The command, with its text and parameters.</param>
        void InterceptCommand(Guid transactionId, Type entityType, CommandInfo commandInfo, IDbCommand dbCommand);
    }

    /// <summary>
    /// Names what a command does (e.g. "insert", "select by sequence").
    /// </summary>
    public class CommandInfo
    {
        private readonly string _description;

        public CommandInfo(string description)
        {
            _description = description;
        }

        public override string ToString()
        {
            return _description;
        }
    }
}
