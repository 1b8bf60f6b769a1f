/// <summary>
/// Delegate that returns a name string from two untyped arguments.
/// </summary>
public delegate string GetItemNameCallback(object baseMaster, object master);
