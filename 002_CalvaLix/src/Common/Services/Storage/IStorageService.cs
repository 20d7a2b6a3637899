/*
 * Contract for opening or dropping a database by name; both default to "user".
 */
namespace CalvaLix.Common.Services.Storage
{
    public interface IStorageService
    {
        IDatabase GetDatabase(string dbName = "user");

        void DropDatabase(string dbName = "user");
    }
}
