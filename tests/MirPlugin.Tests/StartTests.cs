using Xunit;

namespace MirPlugin.Tests
{
    public class StartTests
    {
        [Fact]
        public void ShippedStartRefusesOnTheLicenceAndTheTestConfigStarts()
        {
            Assert.Equal("loding module error !", Plugin.ShippedResult);
            Assert.Contains(Plugin.HostMessages, s => s.StartsWith("loading module error ex:Authentication failure"));
            Assert.Equal("MirPlugin", Plugin.Result);
        }

        [Fact]
        public void PluginCommandsRunAndOtherCommandsReachTheHost()
        {
            var p = new Player();
            Assert.Equal(1, p.Run("$d_get S1"));
            Assert.NotEqual("", p["S1"]);

            var before = Host.Host_PreviousCalls("QuestActionProcess");
            Assert.Equal(1, p.Run("SENDMSG hello"));
            Assert.Equal(before + 1, Host.Host_PreviousCalls("QuestActionProcess"));
            Assert.Equal(100, Host.Host_PreviousCode());
            Assert.Equal(-1, p.Run("$no_such_command"));
        }
    }

    public class StopTests
    {
        [Fact]
        public void UnInitPutsTheHostsHandlersBack()
        {
            var p = new Player();
            Assert.Equal("MirPlugin", Plugin.Result);
            Assert.Equal(1, p.Run("$d_get S1"));
            var logins = Host.Host_PreviousCalls("UserLogin1");
            OutDLL.UnInit();
            Assert.Equal(-1, p.Run("$d_get S2"));
            Assert.Equal("", p["S2"]);
            Assert.Equal(1, Host.Host_Login(p.Ptr));
            Assert.Equal(logins + 1, Host.Host_PreviousCalls("UserLogin1"));
            Assert.Equal(77, Host.Host_Attack(p.Ptr, new Player().Ptr, 0, 77, 0));
        }
    }
}
