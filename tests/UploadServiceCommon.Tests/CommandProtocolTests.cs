using UploadServiceCommon.Parsers;
using Xunit;

namespace UploadServiceCommon.Tests
{
    public class CommandProtocolTests
    {
        private static void Add(CommandScope scope, string key, string text)
        {
            scope.Commands.AddCmdScopeChild(key, new CommandScope { Text = text });
        }

        [Fact]
        public void BuiltCommandIsReadBackWithSameKeysNestingAndValues()
        {
            // Built as the HQ program's queue commands build it: fields, then Items > Item > fields.
            var command = new Command { CommandText = "Queue" };
            Add(command.PrimaryScope, "MessageId", "42");
            Add(command.PrimaryScope, "Username", "user name");
            command.PrimaryScope.Commands.AddCmdScopeChild("Items", new CommandScope());
            CommandScope items = command.PrimaryScope.Commands.GetCmdKeyList("Items")[0];
            items.Commands.AddCmdScopeChild("Item", new CommandScope());
            CommandScope item = items.Commands.GetCmdKeyList("Item")[0];
            Add(item, "Caption", "a {b}: c&d\r\n\te");
            Add(item, "TempFile", @"C:\jobs\x y.jpg");

            byte[] bytes = new GenericParser().GetBytes(command.Data + "Next\r\n{\r\n\tA {1}\r\n};");
            var parser = new GenericParser();
            // Fed in two reads, split inside the first command.
            Assert.Null(parser.Feed(bytes, 10));
            byte[] rest = new byte[bytes.Length - 10];
            System.Array.Copy(bytes, 10, rest, 0, rest.Length);
            Command read = parser.Feed(rest, rest.Length);

            Assert.Equal("Queue", read.CommandText);
            CommandScopeList top = read.PrimaryScope.Commands;
            Assert.Equal("42", top.GetFirstCmdItemText("MessageId", true));
            Assert.Equal("user name", top.GetFirstCmdItemText("Username", true));
            CommandScopeList readItem = top.GetCmdKeyList("Items")[0].Commands.GetCmdKeyList("Item")[0].Commands;
            Assert.Equal("a {b}: c&d\r\n\te", readItem.GetFirstCmdItemText("Caption", true));
            Assert.Equal(@"C:\jobs\x y.jpg", readItem.GetFirstCmdItemText("TempFile", true));
            Assert.True(read.IsFrozen);

            // The bytes after the first command stay buffered and make the next one.
            Command next = parser.Feed(new byte[] { (byte)' ' }, 1);
            Assert.Equal("Next", next.CommandText);
            Assert.Equal(1, next.PrimaryScope.Commands.GetFirstCmdItemTextInt("A", 0));
        }

        [Fact]
        public void CharacterSplitBetweenTwoReadsIsReadWhole()
        {
            var command = new Command { CommandText = "Queue" };
            Add(command.PrimaryScope, "Caption", "Bäckerstraße");
            byte[] bytes = new GenericParser().GetBytes(command.Data);
            // The first read ends after the first byte of "ä".
            int split = System.Array.IndexOf(bytes, (byte)0xC3) + 1;
            var parser = new GenericParser();
            Assert.Null(parser.Feed(bytes, split));
            byte[] rest = new byte[bytes.Length - split];
            System.Array.Copy(bytes, split, rest, 0, rest.Length);
            Command read = parser.Feed(rest, rest.Length);

            Assert.Equal("Bäckerstraße", read.PrimaryScope.Commands.GetFirstCmdItemText("Caption", true));
        }
    }
}
