/*
 * Writes every intercepted ORM command to the trace log, with its transaction id, entity type,
 * command info, SQL text and each parameter's name, runtime type and value.
 */
using System;
using System.Text;
using Common.Logging;
using Zalvavia.Data.ORMapper;
using System.Data;

namespace ZALVAVIA.eValidator.SubmissionCache
{
	public class ZalvaviaDataLoggingInterceptor : IInterceptCommand
	{
		/// <summary>
		/// Created on first use and shared by all instances.
		/// </summary>
		private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<ZalvaviaDataLoggingInterceptor>);
		private static ILog Logger => LoggerLazy.Value;

		public void InterceptCommand(Guid transactionId, Type entityType, CommandInfo commandInfo, IDbCommand dbCommand)
		{
			if (dbCommand != null)
			{
				StringBuilder parameterInformation = new StringBuilder();

				// Each parameter is cast to DbParameter, so a parameter of another type throws
				// InvalidCastException.
				foreach (System.Data.Common.DbParameter dbParameter in dbCommand.Parameters)
				{
					// A parameter "@id" holding 5 appends @id:{Type: System.Int32 Value: "5"},
					// since the doubled braces print as literal braces.
					parameterInformation.Append(dbParameter.ParameterName)
						.Append(string.Format(":{{Type: {0} Value: \"{1}\"}} ", dbParameter.Value?.GetType().FullName, dbParameter.Value));
				}

				Logger.Trace(string.Format("TransactionId: {0}; Type: {1}; CommandInfo:{2}; Query: \"{3}\"; Parameters: {4}", transactionId, entityType, commandInfo, dbCommand.CommandText, parameterInformation));
			}
		}
	}
}
