/*
 * Declares a parameterless callback type whose target builds and returns a WPF Page; any state it
 * needs must be captured, since it takes no arguments.
 */
using System.Windows.Controls;


namespace CALROZA.Services
{
    public delegate Page PageFactoryDelegate();
}
