using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard
{
	/// <summary>
	/// Given a view model, returns the corresponding view if possible.
	/// </summary>
	/// <para>
	/// <see href="https://docs.avaloniaui.net/docs/guides/implementation-guides/how-to-use-data-templates#datatemplate-using-inotifydatavalidation-example"/>
	/// </para>
	public class ViewLocator : IDataTemplate
	{
		/// <summary>
		/// Create the view corresponding to the given data.
		/// </summary>
		public Control Build(object? param)
		{
			if (param is null)
			{
				return new TextBlock { Text = "data was null" };
			}

			// Relies on the naming convention: every "ViewModel" in the full name, namespace
			// included, becomes "View".
			var name = param.GetType().FullName!.Replace("ViewModel", "View");
			// Type.GetType with a name that isn't assembly-qualified only searches the calling
			// assembly and core library.
			var type = Type.GetType(name);

			if (type != null)
			{
				// The view type needs a public parameterless constructor, and must derive from
				// Control or the cast throws.
				return (Control)Activator.CreateInstance(type)!;
			}

			return new TextBlock { Text = "Not Found: " + name };
		}

		/// <summary>
		/// Check if this is a valid data type.
		/// </summary>
		public bool Match(object? data)
		{
			return data is ViewModelBase;
		}
	}
}
