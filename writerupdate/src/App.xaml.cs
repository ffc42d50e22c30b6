/*
 * Defines the WPF application class with an empty constructor.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Media.Animation;

namespace writerupdate
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Adds no setup; only the base Application constructor's work happens.
        /// </summary>
        public App()
        {
        }
    }
}
