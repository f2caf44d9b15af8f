/*
 * Pairs an icon string and header text with the ICommand run for a menu entry; all three remain
 * settable after construction.
 */
using System.Windows.Input;

namespace MultiSensorSetupWizard.Models
{
    public class MenuAction
    {
        public MenuAction(string icon, string header, ICommand command)
        {
            Icon = icon;
            Header = header;
            Command = command;

        }
        public string Icon { get; set; }
        public string Header { get; set; }
        public ICommand Command { get; set; }
    }
}
