using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.eVSharedLib;
using ZALVAVIA.eValidator.eVSharedLib.Models;
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace eValidatorWorkstation.cc.zalvavia.www
{
	[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1055.0")]
	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	public class eValidatorCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;
		internal eValidatorCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}
		
		public string Result 
		{
			get 
			{
				this.RaiseExceptionIfNecessary();
				return ((string)(this.results[0]));
			}
		}
	}
}
