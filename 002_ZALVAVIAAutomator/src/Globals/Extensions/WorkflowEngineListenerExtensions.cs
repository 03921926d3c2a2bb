using System.Collections.Generic;


namespace ZALVAVIA.Automator.Globals.Extensions
{
	/// <summary>
	/// WorkflowEngineListener specific extensions
	/// </summary>
	public static class WorkflowEngineListenerExtensions
	{
        /// <summary>
		/// Sets the specified list of variables using listener's Set method
		/// </summary>
		/// <param name="listener">Listener instance to use</param>
		/// <param name="variablesToSet">The variables to set</param>
        public static void SetVariables(this IWorkflowEngineListener listener, IReadOnlyDictionary<string, object> variablesToSet)
        {
            // Variables are set in the dictionary's enumeration order. A failing Set stops the
            // rest.
            foreach (var variable in variablesToSet)
            {
                listener.Set(variable.Key, variable.Value);
            }
        }

        /// <summary>
        /// Sets the variable name to value with added underscore after the name. Variable name + underscore is also set to the value.
        /// </summary>
        public static void SetVariableWithIndirection(this IWorkflowEngineListener listener, string name, object value)
        {
            // For name "x" this sets x to "x_" and x_ to the value, so x holds the name of the
            // variable that holds the value.
            string varWithUnderscore = name + "_";
            listener.Set(name, varWithUnderscore);
            listener.Set(varWithUnderscore, value);
        }
	}
}
