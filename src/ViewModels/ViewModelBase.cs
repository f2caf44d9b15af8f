/*
 * Empty base for view models, inheriting ReactiveUI's property-change notification support.
 */
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
    }
}
