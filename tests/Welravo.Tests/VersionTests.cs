/*
 * Runs the built CLI straight from its build folder, with the temp folder as working directory,
 * and checks that "version" prints exactly the shipped version line.
 */
using Xunit;

namespace Welravo.Tests;

public class VersionTests
{
    [Fact]
    public void Version_PrintsTheShippedVersion_FromAnotherFolder()
    {
        using var cli = Child.Start("dotnet", Path.Combine(Child.BuildOf("Welravo.CLI"), "welravo.dll"), "version");
        Assert.Equal("Version : 1.0.0", cli.WaitForExit().Trim());
    }
}
