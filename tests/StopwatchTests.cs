using Xunit;

namespace ClientTK16L.Tests
{
    public class StopwatchTests
    {
        // RemoteAdmin and the TK16L queue time their answers with Quarerio.Public.Stopwatch
        [Fact]
        public void StopwatchMeasuresElapsedTimeOnThisPlatform()
        {
            var watch = new Quarerio.Public.Stopwatch();
            watch.Start();
            System.Threading.Thread.Sleep(50);
            Assert.InRange(watch.ElapsedMilliseconds, 40u, 5000u);
        }
    }
}
