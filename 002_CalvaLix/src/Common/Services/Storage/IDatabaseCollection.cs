/*
 * Contract for a typed collection keyed by string id, with single and batch forms of Insert and
 * Upsert.
 */
using System.Collections.Generic;

namespace CalvaLix.Common.Services.Storage
{
    public interface IDatabaseCollection<T>
    {
        List<T> FindAll();

        T FindById(string id);

        void Insert(T entity);

        void Insert(IEnumerable<T> entities);

        void Update(T entity);

        void Upsert(T entity);

        void Upsert(IEnumerable<T> entities);

        bool Delete(string id);
    }
}
