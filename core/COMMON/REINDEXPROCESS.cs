namespace DORDARIA.COMMON
{
    /// <summary>
    /// The process codes of DBHandler.ReIndexing: list a company's tables, then rebuild one.
    /// </summary>
    public enum REINDEXPROCESS
    {
        GetTables_Indexinfo = 1,
        Execute_Indexinfo = 2
    }
}
