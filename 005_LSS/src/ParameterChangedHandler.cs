/// <summary>
/// Event handler type that carries a sender and PayloadEventArgs.
/// </summary>
public delegate void ParameterChangedHandler(object sender, PayloadEventArgs e);
