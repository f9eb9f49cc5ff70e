/*
 * Entry point that starts the shared program base with the jalnoria import program. Its importer
 * is built over a Navision provider and the configured table names.
 */
using Selletec.ErpLink.ErpLinkWS;

namespace Selletec.ErpLink.Navision
{
    public class Program : ProgramBase<Settings>
    {
        [System.STAThread()]
        static void Main(string[] args)
        {
            new Program().Start(ImportProgram.jalnoria, args);
        }

        #region Диспетчеры

        protected override IImporter CreateImporter()
        {
            // Each call creates a new provider from Settings.Navision and passes Settings.Tables
            // along with it.
            return new Importer(NavisionProvider.Create(Settings.Navision), Settings.Tables);
        }

        #endregion
    }
}
