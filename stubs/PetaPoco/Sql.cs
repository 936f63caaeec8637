// Stand-in for the PetaPoco micro-ORM (not served here): an SQL fragment with its positional
// arguments, as passed to Database.Update<T>(Sql).
namespace PetaPoco
{
    public class Sql
    {
        public Sql(string sql, params object[] args)
        {
            SQL = sql;
            Arguments = args;
        }

        public string SQL { get; }

        public object[] Arguments { get; }
    }
}
