using Avalonia.Controls;
using ReactiveUI;
using System;
using System.Threading.Tasks;

namespace MultiSensorSetupWizard.Views
{
    /// <summary>
    /// Handles interactions, such as dialog results.
    /// </summary>
    public interface IInteractionHandler
    {
        /// <summary>
        /// Does an interaction with the user.
        /// </summary>
        /// <param name="interaction">Interaction instance</param>
        /// <param name="windowFactory">Callback to instantiate an Avalonia window</param>
        /// <returns>A task that completes when the interaction is done.</returns>
        Task DoInteractionAsync<TInput, TOutput>(IInteractionContext<TInput, TOutput> interaction, Func<Window> windowFactory);
    }
}
