using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TorveZo.Core.Repositories;
using Xunit;

namespace TorveZoCore.Tests
{
    public class Item
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    public class XmlRepositoryTests
    {
        private class ItemRepository : XmlRepositoryBase<string, Item>
        {
            private readonly string _directory;

            public ItemRepository(string directory)
            {
                _directory = directory;
            }

            protected override string RepositoryDirectoryPath => _directory;
            protected override string RepositoryFileName => "items.xml";
            protected override string RepositoryNodeName => "Item";
            protected override string GetItemKey(Item item) => item.Name;
        }

        [Fact]
        public async Task RepositoryStoresAndReadsItems()
        {
            var directory = Path.Combine(Path.GetTempPath(), "torvezo-repo-" + Guid.NewGuid().ToString("N"));
            try
            {
                var repository = new ItemRepository(directory);
                repository.Insert(new Item { Name = "a", Count = 1 });
                repository.Insert(new Item { Name = "b", Count = 2 });
                repository.Insert(new Item { Name = "c", Count = 3 });
                repository.Update(new Item { Name = "a", Count = 10 });
                repository.Delete("b");
                repository.Delete(new Item { Name = "c" });
                repository.Insert(new Item { Name = "d", Count = 4 });
                repository.Commit();

                var reread = new ItemRepository(directory);
                Assert.Equal(new[] { "a", "d" }, (await reread.GetAllAsync()).Select(x => x.Name).OrderBy(x => x).ToArray());
                Assert.Equal(10, reread.GetItem("a").Count);
                Assert.Null(reread.GetItem("b"));
                Assert.Equal("d", reread.SearchFor(x => x.Count < 10).Single().Name);

                // Items are handed out as copies: changing one leaves the stored item as it was.
                reread.GetItem("a").Count = 99;
                Assert.Equal(10, reread.GetAll().Single(x => x.Name == "a").Count);
            }
            finally
            {
                if (Directory.Exists(directory)) Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void RepositoryFileThatCannotBeReadIsNotOverwritten()
        {
            var directory = Path.Combine(Path.GetTempPath(), "torvezo-repo-" + Guid.NewGuid().ToString("N"));
            try
            {
                // A file cut short, as a crash while saving leaves it.
                Directory.CreateDirectory(directory);
                var file = Path.Combine(directory, "items.xml");
                File.WriteAllText(file, "<Item><Item><Name>a</Name>");

                var repository = new ItemRepository(directory);
                Assert.ThrowsAny<Exception>(() => repository.Initialize());
                Assert.ThrowsAny<Exception>(() => repository.Commit());
                Assert.Equal("<Item><Item><Name>a</Name>", File.ReadAllText(file));
            }
            finally
            {
                if (Directory.Exists(directory)) Directory.Delete(directory, true);
            }
        }
    }
}
