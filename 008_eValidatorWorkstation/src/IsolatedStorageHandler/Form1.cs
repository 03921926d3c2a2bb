using System.IO.IsolatedStorage;

namespace IsolatedStorageHandler
{
    /// <summary>
    /// Opens the isolated storage that records which binder a basic licence is bound to.
    /// </summary>
    public static class Form1
    {
        /// <summary>
        /// The machine-wide store when machine is true (setting use_machine_isolated_storage),
        /// else the current user's store; both are scoped to the program's assembly.
        /// </summary>
        public static IsolatedStorageFile Get(bool machine)
        {
            return machine ? IsolatedStorageFile.GetMachineStoreForAssembly() : IsolatedStorageFile.GetUserStoreForAssembly();
        }
    }
}
