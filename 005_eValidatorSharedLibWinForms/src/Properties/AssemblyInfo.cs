using System.Runtime.CompilerServices;

// The list view and link classes shared by the two WinForms programs are internal.
[assembly: InternalsVisibleTo("eValidatorWorkstation")]
[assembly: InternalsVisibleTo("eValidatorBatchProcessing")]
