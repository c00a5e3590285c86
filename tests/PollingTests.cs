/*
 * The temperature poller: a poll against a server on 127.0.0.1 reaches the tile's UI, the rules
 * by which a reply gives a number, and the temperature lost after three failures in a row.
 */
using System.Collections.Generic;
using System.Reflection;
using SOLNOTEC.SDK.UITile.HVAC;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class PollingTests
    {
        [Fact]
        public void polledTemperatureReachesTheUI()
        {
            System.Collections.Specialized.NameValueCollection headers = null;
            // The server hands each request's headers to this callback, so the test can check what
            // the poller sent.
            using (var server = Host.serve(200, "{\"data\":[{\"t\":\"21.5 C\"}]}", out string url, seen => headers = seen))
            using (var driver = Host.start())
            {
                Assert.Null(Host.apply(driver, "URL=" + url + "tile.php?room=1", "Value=data.0.t", "Celsius=true", "Token=abc", "Seconds=5"));
                Assert.True(Host.until(() => driver.Properties.GetValueOrDefault("CurrentTemp") is double));
                // With Celsius=true the reading is converted: 21.5 C becomes 21.5 * 9 / 5 + 32 =
                // 70.7.
                Assert.Equal(70.7, driver.Properties["CurrentTemp"]);
                Assert.Equal(true, driver.Properties["HasCurrentTemp"]);
                Assert.Equal("Bearer abc", headers["Authorization"]);
                Assert.Equal("no-cache", headers["Cache-Control"]);
                Assert.Equal("application/json", headers["Accept"]);
            }
        }

        /// <summary>
        /// The name is a dotted path in which numbers index arrays, and a path ending on an object,
        /// as t does here, still yields the number inside it. An empty name takes a number from the
        /// plain text, with a comma accepted as the decimal point. A path that misses, a non-JSON
        /// reply given a name, or text with no number gives false and 0.
        /// </summary>
        [Theory]
        [InlineData("{\"data\":[{\"t\":\"21.5 C\"}]}", "data.0.t", true, 21.5)]
        [InlineData("{\"data\":[{\"t\":1}]}", "data.1.t", false, 0)]
        [InlineData("{\"data\":{\"t\":1}}", "data.x", false, 0)]
        [InlineData("temp: -3.25F", "", true, -3.25)]
        [InlineData("21,5 C", "", true, 21.5)]
        [InlineData("{\"t\":{\"v\":-4}}", "t", true, -4)]
        [InlineData("71.5", "t", false, 0)]
        [InlineData("no number", "", false, 0)]
        public void parseRules(string reply, string name, bool ok, double value)
        {
            Assert.Equal(ok, TileTemperature.parse(reply, name, out double temp));
            Assert.Equal(value, temp);
        }

        [Fact]
        public void lostOnceAtTheThirdFailureInARow()
        {
            using (var temperature = new TileTemperature())
            {
                int lost = 0;
                temperature.onLost = () => lost++;
                // pollTimeout is private and is reached by reflection. The test expects each call
                // on a fresh TileTemperature to fail.
                var poll = typeof(TileTemperature).GetMethod("pollTimeout", BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 1; i <= 4; i++)
                {
                    poll.Invoke(temperature, null);
                    // onLost fires once on the third failure in a row, and not again on the
                    // fourth.
                    Assert.Equal(i >= 3 ? 1 : 0, lost);
                }
            }
        }
    }
}
