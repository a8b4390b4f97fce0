namespace QWPlatform.DataIntface
{
    /// <summary>
    /// 批量写入的列映射，仅出现在IInsertBuilder.BulkToDB的签名中（SQLite不支持批量写入）
    /// </summary>
    public class DataCopyAttribute
    {
    }
}
