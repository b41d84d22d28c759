/*
 * Defines the WPF application object; its constructor adds no setup of its own.
 */
using System.Windows;

namespace AracYakit
{
    public partial class App : Application
    {
        public App()
        {
        }
    }
}
