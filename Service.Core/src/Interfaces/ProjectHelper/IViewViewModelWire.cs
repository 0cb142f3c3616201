/*
 * Declares one parameterless hook for connecting views to their view models.
 */
namespace Service.Core.Interfaces.ProjectHelper;

public interface IViewViewModelWire
{
    void WireVVM();
}
