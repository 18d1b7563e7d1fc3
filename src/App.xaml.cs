/*
 * The program's start: opens MainWindow (StartupUri in App.xaml).
 */
using System.Windows;

namespace CALROZA
{
    public partial class App : Application
    {
    }
}
