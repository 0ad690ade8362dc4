/*
 * Keyed in-memory store that is loaded lazily from one XML file and written back as a whole on
 * Commit. Subclasses supply the folder, file name, element name and key extractor; items are read
 * and written with XmlSerializer. The first access through RepositoryContents loads the file, and
 * Insert, Delete and Update then change only memory until Commit saves every item. Every read
 * returns copies produced by an XML round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using TorveZo.Logging;

namespace TorveZo.Core.Repositories
{
    public abstract class XmlRepositoryBase<TKey, TValue> : IRepository<TKey, TValue>
    {
        #region readonly

        private readonly ITorveZoLogger _logger;
        private readonly Dictionary<TKey, TValue> _repositoryContents;

        #endregion

        #region fields

        /// <summary>
        /// Set only after a complete load; it is the flag that both checks in Initialize test.
        /// </summary>
        private bool _loaded;

        #endregion

        #region abstract

        protected abstract string RepositoryDirectoryPath { get; }
        protected abstract string RepositoryFileName { get; }
        protected abstract string RepositoryNodeName { get; }
        protected abstract TKey GetItemKey(TValue item);

        #endregion

        #region ctor

        protected XmlRepositoryBase(ITorveZoLogger logger)
        {
            _logger = logger;
            _loaded = false;
            _repositoryContents= new Dictionary<TKey, TValue>();
        }

        protected XmlRepositoryBase()
        {
            _logger = new NullWrapper();
            _loaded = false;
            _repositoryContents = new Dictionary<TKey, TValue>();
        }

        #endregion ctor

        #region methods

        /// <summary>
        /// Every public member goes through this property, so the first access of any kind triggers
        /// the load.
        /// </summary>
        protected Dictionary<TKey, TValue> RepositoryContents
        {
            get
            {
                if (!_loaded) Initialize();

                return _repositoryContents;
            }
        }

        public void Insert(TValue newItem)
        {
            if (newItem == null) throw new ArgumentException(@"item");
            // Works as an upsert: an existing key is overwritten and a new key is added.
            if (RepositoryContents.ContainsKey(GetItemKey(newItem)))
            {
                RepositoryContents[GetItemKey(newItem)] = newItem;
            }
            else
            {
                RepositoryContents.Add(GetItemKey(newItem),newItem);
            }
        }

        public void Delete(TKey key)
        {
            // A key that is not present is ignored.
            RepositoryContents.Remove(key);
        }

        public void Delete(TValue deletedItem)
        {
            Delete(GetItemKey(deletedItem));
        }

        public void Update(TValue updatedItem)
        {
            Insert(updatedItem);
        }

        public TValue GetItem(TKey key)
        {
            TValue result;
            RepositoryContents.TryGetValue(key, out result);
            // Returns a copy, so changing the result does not affect the stored item until it is
            // passed back to Insert or Update.
            return CloneItem(result);
        }

        public IQueryable<TValue> SearchFor(Expression<Func<TValue, bool>> predicate)
        {
            IQueryable<TValue> query = RepositoryContents.Values.AsQueryable();
            // Deferred: the filter and the copying run only when the query is enumerated, over
            // whatever the dictionary holds at that moment.
            return query.Where(predicate).Select(x => CloneItem(x));
            
        }

        public IQueryable<TValue> GetAll()
        {
            return RepositoryContents.Values.AsQueryable().Select(x => CloneItem(x));
        }

        public async Task<IQueryable<TValue>> GetAllAsync()
        {
            // Loads the file on a thread-pool thread, so the first read does not block the
            // caller's thread.
            if (!_loaded) await Task.Run(() => Initialize());
            return RepositoryContents.Values.AsQueryable().Select(x=>CloneItem(x));
        }

        public void Initialize()
        {
            if (_loaded) //optimistic
                return;

            // Second check under the lock, so concurrent first callers load the file only once.
            lock (_repositoryContents)
            {
                if (_loaded) //pessimistic
                    return;

                // Discards any entries added before the load finished, so the file's contents
                // replace them.
                _repositoryContents.Clear();

                LoadRepository();
            }
        }

        public void Commit()
        {
            // Loads first; otherwise saving an unloaded repository would overwrite the file with
            // an empty root.
            if (!_loaded) Initialize();
            SaveRepository();
        }

        #endregion methods

        #region privates

        private TValue CloneItem(TValue item)
        {
            // Deep copy made by serializing the item to XML and parsing it back into a new
            // instance.
            return CreateObjectFromXElement(ItemToXElement(item));
        }


        private void LoadRepository()
        {
            IEnumerable<XElement> rootNodes = GetRepositoryNodes(GetRootNode());

            foreach (var item in rootNodes.Select(CreateObjectFromXElement))
            {
                // A key that appears twice in the file makes Add throw, which aborts the load and
                // leaves _loaded false.
                _repositoryContents.Add(GetItemKey(item),item);
            }

            _loaded = true;
        }

        private static XElement ItemToXElement(TValue action)
        {
            using (var sr = new MemoryStream())
            {
                using (TextWriter wr = new StreamWriter(sr))
                {
                    var deploymentTypeSerializer = new XmlSerializer(typeof(TValue));
                    deploymentTypeSerializer.Serialize(wr, action);
                    return XElement.Parse(Encoding.UTF8.GetString(sr.ToArray()));
                }
            }
        }

        private XElement RepositoryToXml()
        {
            // The root element takes RepositoryNodeName, and each child is named whatever
            // XmlSerializer uses for TValue.
            var result = new XElement(RepositoryNodeName);

            foreach (var item in _repositoryContents.Values)
            {
                result.Add(ItemToXElement(item));
            }
            return result;
        }

        private void VerifyDirectory()
        {
            //check that directory exists
            if (Directory.Exists(RepositoryDirectoryPath)) return;
            try
            {
                Directory.CreateDirectory(RepositoryDirectoryPath);
            }
            catch (Exception ex)
            {
                // A failure to create the folder is only logged; the Save that follows then fails
                // on its own if the path is unusable.
                _logger.WriteToLog<XmlRepositoryBase<TKey, TValue>>(LoggingLevel.Fatal,"Error caught while writing to directory: "+ ex.Message);
            }
        }

        private void SaveRepository()
        {
            XElement root = RepositoryToXml();
            VerifyDirectory();
            // Rewrites the entire file from the in-memory contents.
            root.Save(Path.Combine(RepositoryDirectoryPath, RepositoryFileName));
        }

        private XElement GetRootNode()
        {
            string filePath = Path.Combine(RepositoryDirectoryPath, RepositoryFileName);
            // A missing file yields a null root, which GetRepositoryNodes turns into an empty
            // list, so the repository starts empty.
            if (!File.Exists(filePath)) return null;

            XDocument repositoryXml = XDocument.Load(filePath);
            return repositoryXml.Root;
        }

        private IEnumerable<XElement> GetRepositoryNodes(XContainer repositoryRoot)
        {
            if (repositoryRoot == null)
                return new List<XElement>();

            // Reads only the direct children of the root whose name equals RepositoryNodeName.
            return repositoryRoot.Elements(RepositoryNodeName);
        }
        
        private static TValue CreateObjectFromXElement(XElement xElement)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xElement.ToString())))
            {
                var xmlSerializer = new XmlSerializer(typeof(TValue));

                return (TValue)xmlSerializer.Deserialize(stream);
            }
        }

        #endregion privates
    }
}
