/*
 * Temporarily sets a public property through reflection. The extension method builds a
 * ScopedPropertySetter, whose constructor saves the current value and then writes the new one. Its
 * Dispose writes the saved value back, so a using block restores the property on exit.
 */
using System.Reflection;

namespace MultiSensorSetupWizard;

public static class PropertyManagement
{
	public static IDisposable GetScopedPropertySetter<T>(this object obj, string propertyName, T tempValue)
	{
		return new ScopedPropertySetter<T>(obj, propertyName, tempValue);
	}
}

/// <summary>
/// A disposable class which takes care of temporarily setting a property.
/// </summary>
public class ScopedPropertySetter<T> : IDisposable
{
	private readonly PropertyInfo _property;
	private readonly object _obj;
	private readonly object? _originalValue;
	private bool _disposedValue;

	public ScopedPropertySetter(object obj, string propertyName, T value)
	{
		_obj = obj ?? throw new ArgumentNullException(nameof(obj));
		_property = _obj.GetType().GetProperty(propertyName) ?? throw new ArgumentException($"Public property {propertyName} could not be resolved against {_obj.GetType().FullName}", nameof(propertyName));
		// The types must match exactly. A property declared as object is rejected for T of string,
		// even though the value would be assignable.
		if (_property.PropertyType != typeof(T))
		{
			throw new ArgumentException($"Public property {propertyName} must be of type {typeof(T).FullName}", nameof(propertyName));
		}
		if (!_property.CanRead || !_property.CanWrite)
		{
			throw new ArgumentException($"Public property {propertyName} must have a public getter and setter.", nameof(propertyName));
		}
		_originalValue = _property.GetValue(_obj);
		_property.SetValue(obj, value);
	}

	protected virtual void Dispose(bool disposing)
	{
		// The flag makes repeated Dispose calls restore the value only once, so a second call does
		// not overwrite a later change.
		if (!_disposedValue)
		{
			if (disposing)
			{
				// Restore the original value
				_property.SetValue(_obj, _originalValue);
			}

			_disposedValue = true;
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
