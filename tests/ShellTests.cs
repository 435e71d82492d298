using System;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.LanguageService.PostgreSql;
using Devart.Shell;
using Xunit;

namespace Tests
{
  // The shell's services are static: every test class that starts the shell belongs to this
  // collection, so no two run at once.
  [Collection("Shell")]
  public class ShellTests
  {
    private static TestProduct Product()
    {
      return new TestProduct(type => type == ProductInfoString.ProductName ? "Shell Test Product" : string.Empty);
    }

    private class Service { }

    private class Consumer
    {
      public Consumer(string name, IIocContainer container, Service service)
      {
        Name = name; Container = container; Service = service;
      }
      public string Name; public IIocContainer Container; public Service Service;
    }

    // Behind the licence check: the shell is started directly. A command it has no runner for
    // ends console mode with the usage code, after the registrations are made: 009's
    // registration gives its name converter, in the root and in the provider's container.
    [Fact]
    public void StartedShellResolvesRegistrations()
    {
      Assert.Equal(ShellHost.UsageErrorCode, TestServer.StartShell(Product()));
      Assert.True(ServiceManager.Features.IsAvailable("DataComparerCommandLine"));
      Assert.False(ServiceManager.Features.IsAvailable("SchemaComparer"));
      Assert.IsType<PgSqlNameConverter>(ServiceManager.Container.Resolve<ISchemaObjectNameConverter>());
      Assert.Same(ServiceManager.Container.Resolve<ISchemaObjectNameConverter>(),
        ServiceManager.GetContainer(Constants.PgSqlProviderId).Resolve<ISchemaObjectNameConverter>());
    }

    // Needs a display (xvfb-run): the window is titled from the product and closing it ends with 0.
    [Fact]
    public void MainWindowShowsProductNameAndClosesWithZero()
    {
      string title = null;
      int code = -1;
      Exception error = null;
      var thread = new System.Threading.Thread(() =>
      {
        try
        {
          Run();
        }
        catch (Exception e)
        {
          error = e;
        }
      });
      void Run()
      {
        var timer = new Timer { Interval = 300 };
        timer.Tick += delegate
        {
          if (Application.OpenForms.Count == 0) return;
          timer.Stop();
          title = Application.OpenForms[0].Text;
          Application.OpenForms[0].Close();
        };
        timer.Start();
        using (var shell = new ShellHost(new ShellInitParameters(Product())))
          code = shell.Start(new string[0]);
      }
      thread.SetApartmentState(System.Threading.ApartmentState.STA);
      thread.Start();
      Assert.True(thread.Join(TimeSpan.FromSeconds(60)));
      Assert.Null(error);
      Assert.Equal("Shell Test Product", title);
      Assert.Equal(0, code);
    }

    [Fact]
    public void ChildContainerFallsBackToParentAndInjects()
    {
      var root = new IocContainer();
      root.RegisterSingletone<Service, Service>();
      IIocContainerBuilder child = root.CreateContainer(Guid.Empty);
      child.Register<Consumer, Consumer>();

      var consumer = root[Guid.Empty].Resolve<Consumer>("x");
      Assert.Equal("x", consumer.Name);
      Assert.Same(child, consumer.Container);
      Assert.Same(root.Resolve<Service>(), consumer.Service);
      Assert.Throws<InvalidOperationException>(() => root.Resolve<IDisposable>());
      Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => root[Guid.NewGuid()]);
    }

    [OptionGroup(Name = "TestGroup")]
    private class TestOptions : OptionGroup
    {
      [System.ComponentModel.DefaultValue(true)]
      public bool Flag { get; set; }

      [System.ComponentModel.DefaultValue(5)]
      public int Count { get; set; }
    }

    [Fact]
    public void OptionGroupStartsAtDefaultsAndConvertsValues()
    {
      var options = new TestOptions();
      Assert.True(options.GetValue<bool>("Flag"));
      options.SetValue("Count", "7");
      Assert.Equal(7, options.Count);
      Assert.Equal(5, options.GetDefaultValue<int>("Count"));
      Assert.False(options.IsOptionSupported("GroupName"));
      Assert.Throws<ArgumentException>(() => options.SetValue("Missing", 1));
      Assert.Equal(2, Devart.Shell.Common.OptionGroup.OptionGroupInfo.FromType(typeof(TestOptions)).Options.Count);
    }

    [Fact]
    public void FeatureListIsSplitOnSemicolons()
    {
      var features = new FeaturesContainer();
      features.AddFeatures("A; B;;C");
      Assert.True(features.IsAvailable("B"));
      Assert.False(features.IsAvailable(""));
      Assert.False(features.IsAvailable("a"));
    }
  }
}
