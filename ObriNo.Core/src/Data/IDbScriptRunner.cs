namespace ObriNo.Core.Data
{
    /// <summary>
    /// Owns the database file: creates it, brings its schema up to date and gives the connection
    /// string for it.
    /// </summary>
    public interface IDbScriptRunner
    {
        string ConnectionString { get; }

        void CreateDatabaseIfNotExists();

        void UpgradeDb();
    }
}
