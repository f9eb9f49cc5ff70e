/*
 * Three row actions, internal to this assembly.
 */
namespace Selletec.ErpLink.Navision
{
    internal enum RowAction
    {
        None,
        CreateUpdate,        
        OnlyCreate
    }
}
