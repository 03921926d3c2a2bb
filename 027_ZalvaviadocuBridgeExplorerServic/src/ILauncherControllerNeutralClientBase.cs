namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
    using Newtonsoft.Json;
    using System = global::System;
    
    
    /// <summary>
    /// Exploring legacy service
    /// Version: v1
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public interface ILauncherControllerNeutralClientBase
    {
        
        /// <param name="invokerLink">Link to the javascript file</param>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="UnitOfWorkNotFoundException">Uow with provided token is not found</exception>
        /// <exception cref="GenericException">Execution was not possible</exception>
        System.Threading.Tasks.Task InvokeAsync(string invokerLink);
        
        /// <param name="invokerLink">Link to the javascript file</param>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="UnitOfWorkNotFoundException">Uow with provided token is not found</exception>
        /// <exception cref="GenericException">Execution was not possible</exception>
        void Invoke(string invokerLink);
        
        /// <param name="invokerLink">Link to the javascript file</param>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="UnitOfWorkNotFoundException">Uow with provided token is not found</exception>
        /// <exception cref="GenericException">Execution was not possible</exception>
        System.Threading.Tasks.Task InvokeAsync(string invokerLink, System.Threading.CancellationToken cancellationToken);
    }
}
