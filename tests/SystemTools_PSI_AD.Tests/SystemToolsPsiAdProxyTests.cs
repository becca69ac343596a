/*
 * Runs the proxy against a temporary JSON directory file named by AD_DIRECTORY, with PSModulePath
 * aimed at a stubs folder, then rereads the file to check what each call wrote. xUnit builds a
 * fresh instance per test, so each test starts from the same two entries, and Dispose deletes the
 * file.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace SystemTools_PSI_AD.Tests
{
    // One class: the tests set the process's PSModulePath and AD_DIRECTORY.
    public class SystemToolsPsiAdProxyTests : IDisposable
    {
        private const string Unit = "OU=Sales,DC=example,DC=com";
        private const string User = "CN=Ann Lee,OU=Sales,DC=example,DC=com";
        private readonly string directory = Path.GetTempFileName();
        private readonly ISystemToolsPsiAdProxy proxy = new SystemToolsPsiAdProxy();

        public SystemToolsPsiAdProxyTests()
        {
            // Doubled braces escape the interpolation, giving {"OU=Sales,…": {"objectClass":
            // "organizationalUnit"}, "CN=Ann Lee,…": {"objectClass": "user"}}.
            File.WriteAllText(directory, $"{{\"{Unit}\": {{\"objectClass\": \"organizationalUnit\"}}, \"{User}\": {{\"objectClass\": \"user\"}}}}");
            Environment.SetEnvironmentVariable("AD_DIRECTORY", directory);
            // Climbs five levels from the build output to the stubs folder, so module lookup
            // searches there.
            Environment.SetEnvironmentVariable("PSModulePath", Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
        }

        public void Dispose() => File.Delete(directory);

        /// <summary>
        /// Parses the file afresh on each call; a missing identity or flag makes the lookup fail
        /// rather than yield false.
        /// </summary>
        private bool Flag(string identity, string name) => (bool)JsonNode.Parse(File.ReadAllText(directory))[identity][name];

        [Fact]
        public void SetPreventAccidentalDeletionSetsThenClearsTheFlag()
        {
            proxy.SetPreventAccidentalDeletion(Unit, "TRUE", out string error);
            Assert.Equal("", error);
            Assert.True(Flag(Unit, "ProtectedFromAccidentalDeletion"));

            // Protect is passed as text, so "FALSE" must clear what "TRUE" set.
            proxy.SetPreventAccidentalDeletion(Unit, "FALSE", out error);
            Assert.Equal("", error);
            Assert.False(Flag(Unit, "ProtectedFromAccidentalDeletion"));
        }

        [Fact]
        public void SetCannotChangePasswordSetsTheFlagOnAUser()
        {
            proxy.SetCannotChangePassword(User, "TRUE", out string error);
            Assert.Equal("", error);
            Assert.True(Flag(User, "CannotChangePassword"));
        }

        [Fact]
        public void UnknownIdentityComesBackInErrorAndChangesNothing()
        {
            // Comparing the raw text catches any rewrite of the file, even one with unchanged
            // data.
            string before = File.ReadAllText(directory);
            proxy.SetPreventAccidentalDeletion("OU=Nowhere,DC=example,DC=com", "TRUE", out string error);
            Assert.Contains("OU=Nowhere,DC=example,DC=com", error);
            Assert.Equal(before, File.ReadAllText(directory));
        }

        [Fact]
        public void MissingModuleComesBackInError()
        {
            // Points module lookup at a folder without the module; the constructor restores the
            // path before the next test.
            Environment.SetEnvironmentVariable("PSModulePath", Path.GetTempPath());
            proxy.SetCannotChangePassword(User, "TRUE", out string error);
            Assert.Contains("'ActiveDirectory' was not loaded", error);
        }
    }
}
