using System;
using System.ComponentModel;
using SRDebugger.Internal;
using SRF.Service;
using UnityEngine;
using UnityEngine.Scripting;

/// <summary>
/// [Preserve] keeps Unity's managed code stripping from removing this class.
/// </summary>
[Preserve]
// ReSharper disable InconsistentNaming
public class SROptions : INotifyPropertyChanged
{
    #region Attributes

    /// <summary>
    ///     Alternative attribute for overriding Data-bound Debug Option member names
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public DisplayNameAttribute(String displayName) : base(displayName)
        {
        }
    }

    /// <summary>
    ///     Provides an increment for NumberField options
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : SRDebugger.IncrementAttribute
    {
        public IncrementAttribute(double increment) : base(increment)
        {
        }
    }

    /// <summary>
    ///     Provides validation for number and text fields
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : SRDebugger.NumberRangeAttribute
    {
        public NumberRangeAttribute(double min, double max) : base(min, max)
        {
        }
    }

    /// <summary>
    ///     Alternative attribute to set the order of Data-bound Debug Options
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class SortAttribute : SRDebugger.SortAttribute
    {
        public SortAttribute(int priority) : base(priority)
        {
        }
    }

    #endregion

    private static SROptions _current;

    /// <summary>
    ///     Returns the current instance of SROptions.
    ///     Use this to check the current values of options.
    /// </summary>
    public static SROptions Current => _current;
    /// <summary>
    /// AfterSceneLoad runs once after the first scene has loaded; Current is null until then.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void OnStartup()
    {
        _current = new SROptions();
        // Registers the instance with SRDebugger so its members are listed as debug options.
        SRServiceManager.GetService<InternalOptionsRegistry>().AddOptionContainer(Current);
    }

    public event SROptionsPropertyChanged PropertyChanged;

    /// <summary>
    /// Raises the SRDebugger event first, then the standard INotifyPropertyChanged event, each only
    /// if it has subscribers.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        // Copying to a local means a handler removed between the null check and the call can't
        // cause a null call.
        var handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, propertyName);
        }

        var handler2 = InterfacePropertyChangedEventHandler;
        if (handler2 != null)
        {
            handler2(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #region INotifyPropertyChanged

    private event PropertyChangedEventHandler InterfacePropertyChangedEventHandler;

    /// <summary>
    /// Explicit implementation keeps the interface event apart from the public PropertyChanged,
    /// which uses a different delegate type.
    /// </summary>
    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add { InterfacePropertyChangedEventHandler += value; }
        remove { InterfacePropertyChangedEventHandler -= value; }
    }

    #endregion
}
