/*
 * Lists the import programs; each member's name goes out as the service's program query value.
 */
namespace Selletec.ErpLink.ErpLinkWS
{
    public enum ImportProgram
    {
        jalnoria
    }
}
