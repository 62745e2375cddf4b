/*
 * Defines the WPF application class, with no members of its own.
 */
using System.Windows;

namespace MelleVan
{
    public class App : Application
    {
    }
}
