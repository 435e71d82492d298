using System;
using System.Drawing;
using Devart.Shell;
using Xunit;

// The shell's services are static and several test classes start it: the classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  // The test server (PGTEST_HOST, PGTEST_PORT, PGTEST_USER, PGTEST_PASSWORD) and the shell's start.
  internal static class TestServer
  {
    internal static string Env(string name, string fallback)
    {
      string value = Environment.GetEnvironmentVariable(name);
      return string.IsNullOrEmpty(value) ? fallback : value;
    }

    internal static string ConnectionString(string database = "postgres", string password = null)
    {
      return string.Format("Host={0};Port={1};User Id={2};Password={3};Database={4}",
        Env("PGTEST_HOST", "127.0.0.1"), Env("PGTEST_PORT", "54320"), Env("PGTEST_USER", "postgres"),
        password ?? Env("PGTEST_PASSWORD", "devpass"), database);
    }

    // Behind the licence check: the shell is started directly; a command it has no runner for
    // ends console mode (with the usage code) after the parts' registrations are made.
    internal static int StartShell(IProductInfo product = null)
    {
      using (var shell = new ShellHost(new ShellInitParameters(product ?? new TestProduct())))
        return shell.Start(new[] { "/nosuchcommand" });
    }
  }

  // Product info for the shell; its strings are empty unless given.
  internal class TestProduct : IProductInfo
  {
    private readonly Func<ProductInfoString, string> strings;

    public TestProduct(Func<ProductInfoString, string> strings = null) { this.strings = strings; }

    public string GetString(ProductInfoString type) { return strings == null ? string.Empty : strings(type); }
    public Version Version { get { return new Version(1, 0); } }
    public BuildType BuildType { get { return BuildType.Release; } }
    public Icon Icon { get { return null; } }
    public Image GetImage(ProductImage imageType) { return null; }
  }
}
