/*
 * Code-behind for the review page, typed to ReviewViewModel through ReactiveUserControl; it only
 * loads its markup.
 */
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Views
{
    public partial class ReviewView : ReactiveUserControl<ReviewViewModel>
    {
        public ReviewView()
        {
            InitializeComponent();
        }
    }
}
