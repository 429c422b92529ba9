/*
 * Holds three nullable settings, where null leaves each one unset.
 */
namespace AdornosMod
{
    internal sealed class ConfigurationManagerAttributes
    {
        public bool? IsAdvanced;
        public bool? Browsable;
        public int? Order;
    }
}
