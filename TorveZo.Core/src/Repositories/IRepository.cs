using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TorveZo.Core.Repositories
{
    /// <summary>
    /// A store of items by key. Changes are kept in memory until Commit.
    /// </summary>
    public interface IRepository<TKey, TValue>
    {
        void Insert(TValue newItem);

        void Delete(TKey key);

        void Delete(TValue deletedItem);

        void Update(TValue updatedItem);

        TValue GetItem(TKey key);

        IQueryable<TValue> SearchFor(Expression<Func<TValue, bool>> predicate);

        IQueryable<TValue> GetAll();

        Task<IQueryable<TValue>> GetAllAsync();

        void Initialize();

        void Commit();
    }
}
