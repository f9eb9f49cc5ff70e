/*
 * Adds Navision connection settings and table names to the base settings.
 */
namespace Selletec.ErpLink.Navision
{
    public class Settings : SettingsBase
    {
        public NavisionConnectionSettings Navision { get; set; }
        public TableNames Tables { get; set; }

        public Settings()
        {
            // Tables starts non-null, so its defaults apply until replaced; Navision stays null
            // until it is set.
            Tables = new TableNames();
        }
    }
}
