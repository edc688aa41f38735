/*
 * Checks the messages that Bot's string indexer returns for each property, where an empty string
 * means the value passes.
 */
using Xunit;

namespace RPA.ManagedBA.Tests
{
    /// <summary>
    /// Only the branches that end before the uniqueness checks, which need the window.
    /// </summary>
    public class BotTests
    {
        /// <summary>
        /// Both ports are expected to give the same range message.
        /// </summary>
        [Theory]
        [InlineData(1023)]
        [InlineData(65536)]
        public void AgentPortOutOfRangeIsRefused(int port)
        {
            var bot = new Bot { AgentPort = port };

            Assert.Equal("Incorrect port number", bot["AgentPort"]);
        }

        [Fact]
        public void WorkerPortIsOptionalButCheckedWhenGiven()
        {
            // A missing worker port yields no error, but a given one gets the same port message as
            // AgentPort.
            Assert.Equal(string.Empty, new Bot { WorkerPort = null }["WorkerPort"]);
            Assert.Equal("Incorrect port number", new Bot { WorkerPort = 80 }["WorkerPort"]);
        }

        [Fact]
        public void UsernameMustBeGiven()
        {
            Assert.Equal("Specify username", new Bot { Username = "" }["Username"]);
            Assert.Equal("Specify username", new Bot { Username = null }["Username"]);
        }

        [Fact]
        public void EmptyFleetIsRefusedWhileAMissingOnePasses()
        {
            // Unlike Username, a null Fleet passes and only an empty string is refused.
            Assert.Equal("Specify fleet name", new Bot { Fleet = "" }["Fleet"]);
            Assert.Equal(string.Empty, new Bot { Fleet = null }["Fleet"]);
        }
    }
}
