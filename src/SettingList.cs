/// <summary>
/// Session setting a ControlEnabler depends on.
/// </summary>
public enum SettingList
{
    UseCashierStatus,
    UseCurrency,
    UseCurrencyAndLanguage
}
