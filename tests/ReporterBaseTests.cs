/*
 * Checks how HBReporterBase turns a path into report nodes, using a liabilities reporter built
 * from three nulls: GetReportNodes ignores separators and empty segments, GetReportNodes2 honours
 * only its given separator, and null and empty paths name different levels.
 */
using PELRILOR.ServerSideComponents.Reports;
using Xunit;

namespace PELRILOR.Tests
{
    // The path rules of HBReporterBase, through a reporter whose upper levels need no database.
    public class ReporterBaseTests
    {
        /// <summary>
        /// Shared by every test, so these tests rely on the path calls leaving the reporter
        /// unchanged.
        /// </summary>
        static readonly HBLiabilitiesReporter Reporter = HBLiabilitiesReporter.CreateLiabilitiesReporter(null, null, null);
        static readonly string[] Remainders = { "Дебиторская задолженность", "Кредиторская задолженность" };

        [Theory]
        [InlineData("Остаток")]
        [InlineData("/Остаток/")]
        [InlineData("\\Остаток")]
        [InlineData("::Остаток")]
        public void GetReportNodesSplitsOnEverySeparatorAndDropsEmptySegments(string path)
        {
            Assert.Equal(Remainders, Reporter.GetReportNodes(path));
        }

        [Fact]
        public void GetReportNodes2SplitsOnlyOnTheGivenSeparator()
        {
            Assert.Equal(Remainders, Reporter.GetReportNodes2("||Остаток||", "||"));
            Assert.Empty(Reporter.GetReportNodes2("Остаток/x", "|"));
            // An empty separator yields no nodes at all.
            Assert.Empty(Reporter.GetReportNodes2("Остаток/", ""));
        }

        [Fact]
        public void NullAndEmptyPathsGiveRootAndSections()
        {
            Assert.Equal(new[] { "Обязательства" }, Reporter.GetReportNodes(null));
            Assert.Equal(new[] { "Обязательства" }, Reporter.GetReportNodes2(null, "/"));
            // Unlike null, which gives the single root, the empty path yields the five top
            // sections.
            Assert.Equal(5, Reporter.GetReportNodes("").Length);
        }
    }
}
