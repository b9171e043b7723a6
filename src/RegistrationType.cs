/// <summary>
/// Where the registration popup was opened from.
/// </summary>
public enum RegistrationType
{
    Billing,
    Support,
    Settings
}
