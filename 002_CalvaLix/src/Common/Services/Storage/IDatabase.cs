/*
 * Contract for a database of collections found by type or by name; it is IDisposable, so callers
 * dispose it when done.
 */
using System;

namespace CalvaLix.Common.Services.Storage
{
    public interface IDatabase : IDisposable
    {
        IDatabaseCollection<T> GetCollection<T>();

        IDatabaseCollection<T> GetCollection<T>(string name);

        bool Exists(string name);

        bool Exists<T>();

        void DropCollection<T>();

        void DropCollection(string name);

        bool IsEmpty();
    }
}
