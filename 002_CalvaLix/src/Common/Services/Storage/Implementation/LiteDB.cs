/*
 * Wraps a LiteDatabase behind the storage interfaces. A collection is named by the type's simple
 * name unless a name is given. LiteDbCollection pairs a typed collection, used for writes and id
 * lookups, with a raw BsonDocument view of the same collection that FindAll reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace CalvaLix.Common.Services.Storage.Implementation
{
    internal class LiteDb : IDatabase
    {
        private readonly LiteDatabase _liteDatabase;

        public LiteDb(LiteDatabase liteDatabase)
        {
            _liteDatabase = liteDatabase;
        }

        public IDatabaseCollection<T> GetCollection<T>()
        {
            // Uses Name, not FullName, so two types with the same simple name in different
            // namespaces share a collection.
            var name = typeof(T).Name;
            return new LiteDbCollection<T>(_liteDatabase.GetCollection<T>(name), _liteDatabase.GetCollection(name), _liteDatabase.Mapper);
        }

        public IDatabaseCollection<T> GetCollection<T>(string name)
        {
            return new LiteDbCollection<T>(_liteDatabase.GetCollection<T>(name), _liteDatabase.GetCollection(name), _liteDatabase.Mapper);
        }

        public bool Exists(string name)
        {
            return _liteDatabase.CollectionExists(name);
        }

        public bool Exists<T>()
        {
            return _liteDatabase.CollectionExists(typeof(T).Name);
        }

        public void DropCollection<T>()
        {
            _liteDatabase.DropCollection(typeof(T).Name);
        }

        public void DropCollection(string name)
        {
            _liteDatabase.DropCollection(name);
        }

        /// <summary>
        /// True when the database has no collections at all.
        /// </summary>
        public bool IsEmpty()
        {
            return !_liteDatabase.GetCollectionNames().Any();
        }

        /// <summary>
        /// Disposes the LiteDatabase passed in, so this wrapper takes ownership of it.
        /// </summary>
        public void Dispose()
        {
            _liteDatabase.Dispose();
        }
    }

    internal class LiteDbCollection<T> : IDatabaseCollection<T>
    {
        private readonly ILiteCollection<T> _collection;
        private readonly ILiteCollection<BsonDocument> _rawCollection;
        private readonly BsonMapper _mapper;

        public LiteDbCollection(ILiteCollection<T> collection, ILiteCollection<BsonDocument> rawCollection, BsonMapper mapper)
        {
            _collection = collection;
            _rawCollection = rawCollection;
            _mapper = mapper;
        }

        public List<T> FindAll()
        {
            var result = new List<T>();
            // Maps each raw document separately. A document that fails to map is dropped, and the
            // rest of the read still succeeds.
            foreach (var doc in _rawCollection.FindAll())
            {
                try
                {
                    result.Add(_mapper.ToObject<T>(doc));
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        public void Insert(T entity)
        {
            _collection.Insert(entity);
        }

        public void Update(T entity)
        {
            _collection.Update(entity);
        }

        public void Upsert(T entity)
        {
            _collection.Upsert(entity);
        }

        public T FindById(string id)
        {
            // The string id is wrapped as a BsonValue and matched against the document _id. LiteDB
            // maps a property named Id to _id, which lets SettingsService find settings by type
            // name.
            return _collection.FindById(new BsonValue(id));
        }

        public bool Delete(string id)
        {
            // Returns whether a document with that id was removed.
            return _collection.Delete(new BsonValue(id));
        }

        public void Insert(IEnumerable<T> entities)
        {
            _collection.Insert(entities);
        }

        public void Upsert(IEnumerable<T> entities)
        {
            _collection.Upsert(entities);
        }
    }
}
