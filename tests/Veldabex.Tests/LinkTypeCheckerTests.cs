using Veldabex.BizObjects.Linker;
using Xunit;

namespace Veldabex.Tests
{
    public class LinkTypeCheckerTests
    {
        private static LinkDetails Details(ItemLinkType type, bool direct, bool info) =>
            new LinkDetails { LinkType = type, IsLinkGenerated = direct, IsInfoLinkGenerated = info };

        [Fact]
        public void DirectOnlyAcceptsAGeneratedDirectLinkAndNothingElse()
        {
            Assert.True(new DirectOnlyLinkTypeChecker(Details(ItemLinkType.Direct, true, true)).IsLinkTypeValid());
            Assert.False(new DirectOnlyLinkTypeChecker(Details(ItemLinkType.Direct, false, true)).IsLinkTypeValid());
            Assert.False(new DirectOnlyLinkTypeChecker(Details(ItemLinkType.Info, true, true)).IsLinkTypeValid());
            Assert.False(new DirectOnlyLinkTypeChecker(Details(ItemLinkType.Execute, true, true)).IsLinkTypeValid());
        }

        [Fact]
        public void InfoOnlyAcceptsAGeneratedInfoLinkAndTakesDirectAsInfo()
        {
            Assert.True(new InfoOnlyLinkTypeChecker(Details(ItemLinkType.Info, false, true)).IsLinkTypeValid());
            Assert.False(new InfoOnlyLinkTypeChecker(Details(ItemLinkType.Info, true, false)).IsLinkTypeValid());
            Assert.True(new InfoOnlyLinkTypeChecker(Details(ItemLinkType.Direct, false, false)).IsLinkTypeValid());
            Assert.False(new InfoOnlyLinkTypeChecker(Details(ItemLinkType.ExecuteNew, true, true)).IsLinkTypeValid());
        }

        [Fact]
        public void DirectAndInfoAcceptsEachWhenItsLinkIsGenerated()
        {
            Assert.True(new DirectAndInfoLinkTypeChecker(Details(ItemLinkType.Direct, true, false)).IsLinkTypeValid());
            Assert.True(new DirectAndInfoLinkTypeChecker(Details(ItemLinkType.Info, false, true)).IsLinkTypeValid());
            Assert.False(new DirectAndInfoLinkTypeChecker(Details(ItemLinkType.Direct, false, true)).IsLinkTypeValid());
            Assert.False(new DirectAndInfoLinkTypeChecker(Details(ItemLinkType.Info, true, false)).IsLinkTypeValid());
            Assert.False(new DirectAndInfoLinkTypeChecker(Details(default(ItemLinkType), true, true)).IsLinkTypeValid());
        }
    }
}
