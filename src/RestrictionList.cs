/// <summary>
/// What a ControlEnabler restricts: the whole object or only its clicks.
/// </summary>
public enum RestrictionList
{
    DisableObject,
    DisableClick
}
