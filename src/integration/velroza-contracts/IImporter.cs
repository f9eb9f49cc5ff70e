/*
 * Importer contract: open once, import each transformed order document and return its number, then
 * close.
 */
using System.Xml;
using System.Xml.Xsl;

namespace Selletec.ErpLink
{
    public interface IImporter
    {
        bool IsXsltExtensionsExists { get; }

        void Open();
        void Close();
        string Import(XmlDocument order);
        void AddXsltExtensions(XsltArgumentList argumentList);
    }
}
