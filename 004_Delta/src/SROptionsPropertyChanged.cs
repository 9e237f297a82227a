/// <summary>
/// Callback signature passing a sender and the name of the property that changed.
/// </summary>
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
