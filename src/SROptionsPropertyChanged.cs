/// <summary>
/// Handler signature that takes the sender and a property name as a string.
/// </summary>
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
