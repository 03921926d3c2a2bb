// The splash screen and the proxy dialog are built once, in the workstation (008): the splash screen
// is taken from its build; the proxy dialog's source is compiled here too, so that it works on this
// program's settings (Util) and main window.
extern alias workstation;

global using SplashScreen = workstation::SplashScreen;
global using ProxyCredentials = eValidatorWorkstation.ProxyCredentials;
global using Util = eValidatorBatchProcessing.Util;
global using IMainForm = eValidatorBatchProcessing.IMainForm;
