/*
 * Settings every program reads; ProgramBase fills them from XML.
 */
namespace Selletec.ErpLink
{
    public class SettingsBase
    {
        public string ServiceUrl { get; set; }
        public string TransformationFile { get; set; }
    }
}
