/*
 * Tests rules that need no database: IdGenerator's increment of the trailing digits, Filter.Parse
 * of field=value lines, and the XML round trip of NavisionConnectionSettings.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Selletec.ErpLink.Navision.Tests
{
    public class RulesTests
    {
        [Fact]
        public void IdGeneratorIncrementsCarriesAndFailsAtNonDigitOrStart()
        {
            // Only the digits are incremented, and the width is kept: SO1001 plus 1 gives SO1002,
            // and C00990 plus 10 carries to C01000.
            Assert.Equal("SO1002", IdGenerator.Next("SO1001", 1));
            Assert.Equal("C01000", IdGenerator.Next("C00990", 10));
            // A9 plus 1 would carry into the letter, and 99 plus 1 would carry past the first
            // digit; both throw.
            Assert.Throws<ApplicationException>(() => IdGenerator.Next("A9", 1));
            Assert.Throws<ApplicationException>(() => IdGenerator.Next("99", 1));
        }

        [Fact]
        public void FilterParsesSeveralConditionsAndAnEmptyExpression()
        {
            var filter = Filter.Parse("No.=C00010\nE-Mail= info@adatum.example ");

            Assert.Equal(new[] { "No.", "E-Mail" }, filter.Conditions.Select(c => c.Field));
            Assert.Equal(new[] { "C00010", "info@adatum.example" }, filter.Conditions.Select(c => c.Value));
            // Empty text yields no conditions rather than failing.
            Assert.Empty(Filter.Parse("").Conditions);
        }

        [Fact]
        public void NavisionConnectionSettingsRoundTripThroughXml()
        {
            var fileName = Path.GetTempFileName();
            var settings = new NavisionConnectionSettings
            {
                DriverType = "Native", ServerName = "nav01", NetType = "Tcp", DatabaseName = "shop.fdb", CacheSize = 8000,
                UseCommitCache = true, UseWindowsAuthentication = true, User = "erplink", Password = "secret", CompanyName = "CRONUS"
            };

            settings.SaveToXml(fileName);
            var loaded = NavisionConnectionSettings.LoadFromXml(fileName);
            File.Delete(fileName);

            // Properties are compared by reflection, so every public property, including one added
            // later, is checked.
            foreach (var property in typeof(NavisionConnectionSettings).GetProperties())
                Assert.Equal(property.GetValue(settings), property.GetValue(loaded));
            // The file is already deleted, so loading a missing file returns null instead of
            // throwing.
            Assert.Null(NavisionConnectionSettings.LoadFromXml(fileName));
        }
    }
}
