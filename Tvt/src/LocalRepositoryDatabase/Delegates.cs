namespace Tvt.LocalRepositoryDatabase
{
    /// <summary>
    /// update database to 100% when reload is done
    /// Return the total record of database and the progress of reloading 
    /// </summary>
    /// <param name="total"></param>
    /// <param name="current"></param>
    public delegate void DatabaseEvent(int total, int current);
}
