// Stand-in for the inspector DropdownAttribute: names the member that lists the choices; inspector only, no behaviour.
using UnityEngine;

public class DropdownAttribute : PropertyAttribute
{
    public string ValuesMemberName { get; }

    public DropdownAttribute(string valuesMemberName)
    {
        ValuesMemberName = valuesMemberName;
    }
}
