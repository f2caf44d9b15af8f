using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using System;
using System.Text.Json;
using ReactiveUI;
using MultiSensorSetupWizard.Communication;

namespace MultiSensorSetupWizard.Controls;

#region Enums

/// <summary>
/// Enum defining the type of alarm mask.
/// </summary>
public enum AlarmMaskType
{
    /// <summary>
    /// Represents the main alarm mask.
    /// </summary>
    Alarm,
    /// <summary>
    /// Represents the pre-alarm mask.
    /// </summary>
    PreAlarm
}

#endregion
