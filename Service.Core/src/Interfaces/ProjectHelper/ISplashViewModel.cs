/*
 * Exposes an event raised when the splash window has finished loading.
 */
using System;

namespace Service.Core.Interfaces.ProjectHelper;
public interface ISplashViewModel
{
    event EventHandler WindowLoadedCompleted;
}
