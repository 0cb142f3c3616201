using Xunit;
namespace Program.Tests { public class SmokeTest { [Fact] public void Runs() { Assert.NotNull(new PvDotNet.PvSystem()); } } }
