/*
 * Declares navigation to a window type, constrained to WPF Window subclasses.
 */
using System.Windows;

namespace Service.Core.Interfaces.ProjectHelper;

public interface IWindowService
{
    void Transit<TTo>() where TTo : Window;
}
