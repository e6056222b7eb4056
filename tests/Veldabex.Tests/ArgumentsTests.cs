/*
 * Checks that Arguments takes a value written after -, / or -- and =, keeps the spaces inside it,
 * gives a bare flag a non-null entry and gives an absent name null.
 */
using WELRODOR.Utils;
using Xunit;

namespace Veldabex.Tests
{
    public class ArgumentsTests
    {
        [Fact]
        public void ReadsTheFormsCleanupUsersUses()
        {
            var args = new Arguments(new[] { "-c=users.csv", "/m=Main Mandator", "--o=override.config", "-?" });

            Assert.Equal("users.csv", args["c", true]);
            Assert.Equal("Main Mandator", args["m", true]);
            Assert.Equal("override.config", args["o", true]);
            Assert.NotNull(args["?"]);
            Assert.Null(args["h"]);
        }
    }
}
