namespace OBMEVAN.Data.DBUtility
{
    /// <summary>
    /// Holds the connection string that SqlDalPlug hands on from the host.
    /// </summary>
    public abstract class DbHelperSqlDbEx
    {
        public static string ConnectionString = "";
    }
}
