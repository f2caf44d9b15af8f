using Avalonia.Controls;
using Avalonia.ReactiveUI;

using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Views
{
    /// <summary>
    /// Displays the operation mode screen.
    /// </summary>
    public partial class OperationModeView : ReactiveUserControl<OperationModeViewModel>
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="OperationModeView"/> class.
      /// </summary>
      public OperationModeView()
      {
        // Loads the compiled XAML layout; the view model is assigned through ReactiveUserControl's
        // ViewModel property rather than here.
        this.InitializeComponent();
      }
    }
}
