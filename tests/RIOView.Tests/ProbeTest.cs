using Xunit;
namespace RIOView.Tests
{
    public class ProbeTest
    {
        [Fact]
        public void Probe() { Assert.Equal(1, Ray.Aproject.LogModule.LogWriter.Probe()); }
    }
}
