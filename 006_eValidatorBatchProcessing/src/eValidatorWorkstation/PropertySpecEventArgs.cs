/*
 * Declares the handler signature for events that carry PropertySpecEventArgs.
 */
namespace eValidatorWorkstation
{
    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
